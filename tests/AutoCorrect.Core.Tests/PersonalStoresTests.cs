namespace AutoCorrect.Core.Tests;

public class PersonalStoresTests : IsolatedTest
{
    [Fact]
    public void A_word_added_to_the_personal_dictionary_is_there_after_a_reload()
    {
        var dictionary = new PersonalDictionary();
        Assert.True(dictionary.Add(" Kubernetes "));
        Assert.False(dictionary.Add("kubernetes"));
        Assert.False(dictionary.Add("  "));

        var reloaded = new PersonalDictionary();
        Assert.True(reloaded.Contains("KUBERNETES"));
        Assert.Equal(1, reloaded.Count);
        Assert.StartsWith("#", File.ReadLines(reloaded.Path!).First());
    }

    [Fact]
    public void The_api_key_file_is_written_new_and_updated_in_place_among_other_sections()
    {
        var path = PersonalApiKeyStore.Save("sk-first");
        Assert.Equal("[OpenAI]\r\nApiKey=sk-first\r\nModel=gpt-4o-mini\r\n", File.ReadAllText(path));
        Assert.Equal(new PersonalApiKeyCredentials("sk-first", "gpt-4o-mini"), PersonalApiKeyStore.TryLoad());

        var other = TempFile("keys.ini", "[Other]\nApiKey=keep\n\n[OpenAI]\nApiKey=old\n[Tail]\nA=1\n");
        PersonalApiKeyStore.Save("sk-second", "gpt-x", other);
        Assert.Equal(new[] { "[Other]", "ApiKey=keep", "", "[OpenAI]", "ApiKey=sk-second", "Model=gpt-x", "[Tail]", "A=1" },
            File.ReadAllLines(other));
        Assert.Equal(new PersonalApiKeyCredentials("sk-second", "gpt-x"), PersonalApiKeyStore.TryLoad(other));

        var noSection = TempFile("plain.ini", "[Other]\nA=1\n");
        PersonalApiKeyStore.Save("sk-third", null, noSection);
        Assert.Equal("sk-third", PersonalApiKeyStore.LoadRaw(noSection).ApiKey);
    }

    [Fact]
    public void A_placeholder_key_is_not_loaded_as_a_key()
    {
        var path = TempFile("key.ini", "; comment\n[OpenAI]\nApiKey=paste your key here\n");

        Assert.Null(PersonalApiKeyStore.TryLoad(path));
        Assert.Equal("paste your key here", PersonalApiKeyStore.LoadRaw(path).ApiKey);
        Assert.Equal(new PersonalApiKeyCredentials("", ""), PersonalApiKeyStore.LoadRaw(Path.Combine(Temp, "missing.ini")));
        Assert.True(PersonalApiKeyStore.LooksLikePlaceholder("YOUR_API_KEY"));
        Assert.True(PersonalApiKeyStore.LooksLikePlaceholder("changeme"));
        Assert.False(PersonalApiKeyStore.LooksLikePlaceholder("sk-abc123"));
    }
}

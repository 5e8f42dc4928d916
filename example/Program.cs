// Types the given text through the autocorrect engine, then runs it through the local cleanup pipeline.
using System.Text;
using AutoCorrect.Core.Autocorrect;
using AutoCorrect.Core.Correction;
using AutoCorrect.Core.Settings;

var text = string.Join(' ', args);
var settings = new SettingsStore().Load();
var engine = new AutocorrectEngine();
engine.Configure(settings.Autocorrect);

var typed = new StringBuilder();
var word = new WordBuffer();
foreach (var c in text)
{
    if (AutocorrectEngine.IsWordEndChar(c))
    {
        var current = word.Take();
        var match = engine.TryMatch(current);
        typed.Append(match?.CasedReplacement ?? current).Append(c);
    }
    else if (AutocorrectEngine.IsWordChar(c))
    {
        word.Append(c);
    }
    else
    {
        typed.Append(word.Take()).Append(c);
    }
}
typed.Append(word.Take());
Console.WriteLine("Typed:     " + typed);

ICorrectionPipeline pipeline = new LocalCorrectionPipeline();
var result = await pipeline.CorrectAsync(text);
Console.WriteLine("Cleaned:   " + result.CorrectedText);
foreach (var hunk in result.Hunks)
    Console.WriteLine($"  {hunk.CategoryLabel}: \"{hunk.OldText}\" -> \"{hunk.NewText}\"");

using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoCorrect.Core.Correction
{
    /// <summary>
    /// Word-level LCS diff.
    /// </summary>
    public static class WordDiff
    {
        public static List<string> Tokenize(string s)
        {
            var tokens = new List<string>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c))
                {
                    int j = i;
                    while (j < s.Length && char.IsWhiteSpace(s[j])) j++;
                    tokens.Add(s.Substring(i, j - i));
                    i = j;
                }
                else if (char.IsLetterOrDigit(c) || c == '\'')
                {
                    int j = i;
                    while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '\'')) j++;
                    tokens.Add(s.Substring(i, j - i));
                    i = j;
                }
                else
                {
                    tokens.Add(c.ToString());
                    i++;
                }
            }
            return tokens;
        }

        /// <summary>
        /// Atomic hunks (word-level LCS + tighten), then hunks that sit close together in the
        /// original text are merged into one proposal.
        /// </summary>
        public static List<CorrectionHunk> ComputeHunks(string original, string suggestion)
        {
            var raw = ComputeHunksCore(original, suggestion, allowGiantFallback: true);
            return MergeNearbyHunks(ExplodeToAtomicHunks(raw), original);
        }

        /// <summary>
        /// Re-split hunks whose old/new text still contains more than one word pair. Re-running
        /// WordDiff scoped to each oversized hunk gives small, individually-actionable pairs.
        /// </summary>
        public static List<CorrectionHunk> ExplodeToAtomicHunks(IEnumerable<CorrectionHunk> hunks)
        {
            var ordered = new List<CorrectionHunk>();
            foreach (var h in hunks)
                ordered.AddRange(ExplodeOne(h, depth: 0));
            return ordered.Where(x => x.OldText != x.NewText).ToList();
        }

        /// <summary>Merge hunks that are near one another in the original text so each proposal is one coherent span.</summary>
        public static List<CorrectionHunk> MergeNearbyHunks(IReadOnlyList<CorrectionHunk> hunks, string original, int maxGapChars = 2, int maxMergedSpanChars = 40, int maxMergedWords = 4)
        {
            if (hunks.Count <= 1) return hunks.ToList();
            var ordered = hunks.OrderBy(h => h.StartPos).ToList();
            var collapsed = new List<CorrectionHunk>();
            var group = new List<CorrectionHunk> { ordered[0] };
            for (int i = 1; i < ordered.Count; i++)
            {
                var prev = group[^1];
                var cur = ordered[i];
                int prevEnd = prev.StartPos + prev.OldText.Length;
                int gap = cur.StartPos - prevEnd;
                int groupStart = group[0].StartPos;
                int mergedEnd = cur.StartPos + cur.OldText.Length;
                int mergedSpan = mergedEnd - groupStart;
                string mergedOld = original.Length >= mergedEnd && groupStart >= 0
                    ? original.Substring(groupStart, Math.Min(mergedEnd, original.Length) - groupStart)
                    : prev.OldText + cur.OldText;
                int mergedWordCount = CountWordTokens(mergedOld);
                bool gapIsLoose = gap >= 0 && gap <= maxGapChars
                                  && (gap == 0 || original.Length < cur.StartPos
                                      || original.Substring(prevEnd, cur.StartPos - prevEnd).All(c => char.IsWhiteSpace(c) || c == '\'' || c == ',' || c == '-'));
                bool combined = gapIsLoose && mergedSpan <= maxMergedSpanChars && mergedWordCount <= maxMergedWords;
                if (combined)
                {
                    group.Add(cur);
                }
                else
                {
                    collapsed.Add(CollapseGroup(group, original));
                    group = new List<CorrectionHunk> { cur };
                }
            }
            if (group.Count > 0) collapsed.Add(CollapseGroup(group, original));
            return collapsed;
        }

        /// <summary>Collapse a merged group of hunks to a single hunk spanning the original text between the first and last member.</summary>
        private static CorrectionHunk CollapseGroup(List<CorrectionHunk> group, string original)
        {
            if (group.Count == 1) return group[0];
            int start = group[0].StartPos;
            int end = group[^1].StartPos + group[^1].OldText.Length;
            start = Math.Clamp(start, 0, original.Length);
            end = Math.Clamp(end, start, original.Length);
            var oldText = original.Substring(start, end - start);
            var newText = oldText;
            for (int i = group.Count - 1; i >= 0; i--)
            {
                var h = group[i];
                int rel = h.StartPos - start;
                if (rel < 0 || rel + h.OldText.Length > newText.Length) continue;
                if (h.OldText.Length > 0 && !string.Equals(newText.Substring(rel, h.OldText.Length), h.OldText, StringComparison.Ordinal)) continue;
                newText = newText.Substring(0, rel) + h.NewText + newText.Substring(rel + h.OldText.Length);
            }
            var first = group[0];
            return new CorrectionHunk
            {
                StartPos = start,
                OldText = oldText,
                NewText = newText,
                Selected = true,
                Category = first.Category,
                CategoryLabel = first.CategoryLabel,
                ShortMessage = first.ShortMessage,
                RuleId = first.RuleId
            };
        }

        /// <summary>
        /// Recursive splitter. If the hunk is already atomic (1 word old, 1 word new), it passes through.
        /// Otherwise the hunk's own old/new strings are word-LCS'd to find every internal word-pair, and
        /// each sub-hunk is recursed further until everything is atomic.
        /// </summary>
        private static List<CorrectionHunk> ExplodeOne(CorrectionHunk hunk, int depth)
        {
            var tightened = TightenHunk(hunk);
            if (depth > 4) return new List<CorrectionHunk> { tightened };

            int oldWords = CountWordTokens(tightened.OldText);
            int newWords = CountWordTokens(tightened.NewText);
            if (oldWords <= 1 && newWords <= 1) return new List<CorrectionHunk> { tightened };

            var sub = ComputeHunksCore(tightened.OldText, tightened.NewText, allowGiantFallback: false);
            if (sub.Count <= 1) return new List<CorrectionHunk> { tightened };

            var expanded = new List<CorrectionHunk>();
            foreach (var s in sub)
            {
                var recursed = new CorrectionHunk
                {
                    StartPos = tightened.StartPos + s.StartPos,
                    OldText = s.OldText,
                    NewText = s.NewText,
                    Selected = tightened.Selected,
                    Category = tightened.Category,
                    CategoryLabel = tightened.CategoryLabel,
                    ShortMessage = tightened.ShortMessage,
                    RuleId = tightened.RuleId
                };
                expanded.AddRange(ExplodeOne(recursed, depth + 1));
            }
            return expanded;
        }

        private static int CountWordTokens(string s)
        {
            return Tokenize(s).Count(t => t.Length > 0 && (char.IsLetterOrDigit(t[0]) || t[0] == '\''));
        }

        private static List<CorrectionHunk> ComputeHunksCore(string original, string suggestion, bool allowGiantFallback)
        {
            var result = new List<CorrectionHunk>();
            if (original == suggestion) return result;

            var ta = Tokenize(original);
            var tb = Tokenize(suggestion);
            int m = ta.Count, n = tb.Count;
            if (m == 0 || n == 0)
            {
                result.Add(new CorrectionHunk { StartPos = 0, OldText = original, NewText = suggestion });
                return result;
            }
            if (m > 200 || n > 200 || (long)m * n > 30_000)
            {
                if (!allowGiantFallback)
                {
                    result.Add(new CorrectionHunk { StartPos = 0, OldText = original, NewText = suggestion });
                    return result;
                }
                return ComputeHunksChunked(original, suggestion, ta, tb);
            }

            return BuildHunksFromLcs(original, ta, tb);
        }

        /// <summary>Chunked LCS when the token grid is too large for one pass.</summary>
        private static List<CorrectionHunk> ComputeHunksChunked(string original, string suggestion, List<string> ta, List<string> tb)
        {
            var result = new List<CorrectionHunk>();
            int ai = 0, bi = 0;
            int posOld = 0, posNew = 0;

            while (ai < ta.Count || bi < tb.Count)
            {
                while (ai < ta.Count && bi < tb.Count && ta[ai] == tb[bi])
                {
                    posOld += ta[ai].Length;
                    posNew += tb[bi].Length;
                    ai++; bi++;
                }
                if (ai >= ta.Count && bi >= tb.Count) break;

                int syncA = Math.Min(ta.Count, ai + 120), syncB = Math.Min(tb.Count, bi + 120);
                bool found = false;
                for (int step = 1; step <= 120 && !found; step++)
                {
                    if (ai + step < ta.Count)
                    {
                        var bA = ta[ai + step];
                        for (int step2 = 0; step2 <= 120 && bi + step2 < tb.Count; step2++)
                        {
                            if (tb[bi + step2] == bA)
                            {
                                syncA = ai + step;
                                syncB = bi + step2;
                                found = true;
                                break;
                            }
                        }
                    }
                }

                var segOld = string.Concat(ta.Skip(ai).Take(syncA - ai));
                var segNew = string.Concat(tb.Skip(bi).Take(syncB - bi));

                if (segOld != segNew)
                {
                    var segTa = Tokenize(segOld);
                    var segTb = Tokenize(segNew);
                    foreach (var part in BuildHunksFromLcs(segOld, segTa, segTb))
                    {
                        result.Add(new CorrectionHunk
                        {
                            StartPos = posOld + part.StartPos,
                            OldText = part.OldText,
                            NewText = part.NewText
                        });
                    }
                }

                for (int k = ai; k < syncA; k++) posOld += ta[k].Length;
                for (int k = bi; k < syncB; k++) posNew += tb[k].Length;
                ai = syncA;
                bi = syncB;

                if (ai < ta.Count && bi < tb.Count && ta[ai] == tb[bi])
                {
                    posOld += ta[ai].Length;
                    posNew += tb[bi].Length;
                    ai++; bi++;
                    continue;
                }

                if (syncA == ai && syncB == bi)
                {
                    if (ai < ta.Count)
                    {
                        result.Add(new CorrectionHunk
                        {
                            StartPos = posOld,
                            OldText = ta[ai],
                            NewText = bi < tb.Count ? tb[bi] : ""
                        });
                        posOld += ta[ai].Length;
                        ai++;
                        if (bi < tb.Count)
                        {
                            posNew += tb[bi].Length;
                            bi++;
                        }
                    }
                    else if (bi < tb.Count)
                    {
                        result.Add(new CorrectionHunk { StartPos = posOld, OldText = "", NewText = tb[bi] });
                        posNew += tb[bi].Length;
                        bi++;
                    }
                }
            }
            return result.Where(h => h.OldText != h.NewText).Select(TightenHunk).ToList();
        }

        private static List<CorrectionHunk> BuildHunksFromLcs(string original, List<string> ta, List<string> tb)
        {
            int m = ta.Count, n = tb.Count;
            var dp = new int[m + 1, n + 1];
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    dp[i + 1, j + 1] = ta[i] == tb[j]
                        ? dp[i, j] + 1
                        : Math.Max(dp[i, j + 1], dp[i + 1, j]);

            var ops = new List<(string Type, string Old, string New)>();
            int x = m, y = n;
            while (x > 0 || y > 0)
            {
                if (x > 0 && y > 0 && ta[x - 1] == tb[y - 1])
                {
                    ops.Add(("eq", ta[x - 1], tb[y - 1]));
                    x--; y--;
                }
                else if (y > 0 && (x == 0 || dp[x, y - 1] >= dp[x - 1, y]))
                {
                    ops.Add(("ins", "", tb[y - 1]));
                    y--;
                }
                else if (x > 0)
                {
                    ops.Add(("del", ta[x - 1], ""));
                    x--;
                }
                else break;
            }
            ops.Reverse();

            var raw = new List<CorrectionHunk>();
            string curOld = "", curNew = "";
            bool inHunk = false;
            int hunkOldPos = 0, pos = 0;

            foreach (var op in ops)
            {
                if (op.Type == "eq")
                {
                    if (inHunk)
                    {
                        raw.Add(new CorrectionHunk { StartPos = hunkOldPos, OldText = curOld, NewText = curNew });
                        curOld = ""; curNew = ""; inHunk = false;
                    }
                    pos += op.Old.Length;
                }
                else
                {
                    if (!inHunk) { inHunk = true; hunkOldPos = pos; }
                    curOld += op.Old;
                    curNew += op.New;
                    pos += op.Old.Length;
                }
            }
            if (inHunk)
                raw.Add(new CorrectionHunk { StartPos = hunkOldPos, OldText = curOld, NewText = curNew });

            var result = raw.Where(h => h.OldText != h.NewText).Select(TightenHunk).ToList();
            if (result.Count == 0 && original.Length > 0)
                result.Add(new CorrectionHunk { StartPos = 0, OldText = original, NewText = string.Concat(tb) });
            return result;
        }

        /// <summary>Trim shared prefix and suffix so each hunk covers only the changed substring.</summary>
        public static CorrectionHunk TightenHunk(CorrectionHunk hunk)
        {
            var oldT = hunk.OldText ?? "";
            var newT = hunk.NewText ?? "";
            if (oldT.Length == 0 || newT.Length == 0 || oldT == newT) return hunk;

            int p = 0;
            while (p < oldT.Length && p < newT.Length && oldT[p] == newT[p]) p++;
            int t = 0;
            int maxT = Math.Min(oldT.Length - p, newT.Length - p);
            while (t < maxT && oldT[oldT.Length - 1 - t] == newT[newT.Length - 1 - t]) t++;

            // Never cut inside a word — shrink the shared affixes until their boundary is on a word edge
            while (p > 0 && (IsWordChar(oldT[p - 1]) || IsWordChar(newT[p - 1]))) p--;
            while (t > 0 && (IsWordChar(oldT[oldT.Length - t]) || IsWordChar(newT[newT.Length - t]))) t--;

            string finalOld = oldT.Substring(p, oldT.Length - t - p);
            string finalNew = newT.Substring(p, newT.Length - t - p);

            if (finalOld.Length == 0 && finalNew.Length == 0) return hunk;
            if (finalOld == oldT && finalNew == newT) return hunk;

            return new CorrectionHunk
            {
                StartPos = hunk.StartPos + p,
                OldText = finalOld,
                NewText = finalNew,
                Selected = hunk.Selected,
                Category = hunk.Category,
                CategoryLabel = hunk.CategoryLabel,
                ShortMessage = hunk.ShortMessage,
                RuleId = hunk.RuleId
            };
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '\'';

        public static string BuildSuggestion(string original, IEnumerable<CorrectionHunk> hunks)
        {
            var ordered = hunks.OrderBy(h => h.StartPos).ToList();
            if (ordered.Count == 0) return original;
            var parts = new List<string>();
            int cursor = 0;
            foreach (var h in ordered)
            {
                if (h.StartPos < cursor || h.StartPos > original.Length) continue;
                parts.Add(original.Substring(cursor, h.StartPos - cursor));
                parts.Add(h.Selected ? h.NewText : h.OldText);
                cursor = Math.Min(original.Length, h.StartPos + h.OldText.Length);
            }
            parts.Add(original.Substring(cursor));
            return string.Concat(parts);
        }
    }
}

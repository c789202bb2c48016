/*
 * Small string helpers that shape progress and dialog text into bullet lists, paragraphs and
 * joined sentences.
 */
using System.Collections.Generic;
using System.Linq;

namespace FanControl.ViewModels.Utilities
{
    public static class TextFormatter
    {
        public static string BulletPoints(IDictionary<string, string> parameters)
        {
            // Each entry becomes a line that starts with a bullet; an empty input still returns a
            // lone bullet.
            return $"• {string.Join($"{System.Environment.NewLine}• ", parameters.Select(p => $"{p.Key}: {p.Value}"))}";
        }

        public static string BulletPoints(params (string, string)[] parameters)
        {
            return $"• {string.Join($"{System.Environment.NewLine}• ", parameters.Select(p => $"{p.Item1}: {p.Item2}"))}";
        }

        public static string BulletPoints(params string[] parameters)
        {
            return $"• {string.Join($"{System.Environment.NewLine}• ", parameters)}";
        }

        public static string Paragraphs(params string[] paragraphs)
        {
            return string.Join($"{System.Environment.NewLine}{System.Environment.NewLine}", paragraphs);
        }

        public static string TrailingPeriod(this string text, int periodLength = 3)
        {
            // Appends periodLength dots, three by default; a negative length throws.
            return text + new string('.', periodLength);
        }

        public static string Join(string join, params string[] sentences)
        {
            return string.Join(join, sentences.Select(s =>
            {
                // Each piece is trimmed and its first letter upper-cased; pieces that end up empty
                // stay empty but still take a separator slot.
                var str = s.Trim();

                return str.Length == 0 ? str : str.First().ToString().ToUpper() + str.Substring(1);
            }).ToArray());
        }
    }
}

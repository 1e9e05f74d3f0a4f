/*
 * Generates settlement names with a character-level Markov chain. Init trains one node per
 * context, the up to order characters before a position, and counts which character follows it,
 * with '\0' marking the end of a name. Generate walks the chain from the empty context. It allows
 * an end only after minLength, stops at softMaxLength once an end is possible or at hardMaxLength,
 * and regenerates names that contain a forbidden phrase or end with a forbidden word. The accepted
 * name is title-cased with the configured culture, and all randomness comes from the world's
 * deterministic random.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using Random = System.Random;
using Text = System.Text.StringBuilder;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Settlemen Name Generator", menuName = "Rise of Industry/Settlements/Settlemen Name Generator")]
    public class SettlementNameGenerator : ScriptableObject
    {
        public string[] trainingNames;
        public int order;
        public int minLength;
        public int hardMaxLength;
        public int softMaxLength;
        public string[] forbiddenPhrases;
        public string[] forbiddenLastWords;
        public string language = "en-US";

        class MarkovNode
        {
            /// <summary>
            /// Counts of the characters that follow; '\0' is preset to 0, so Next and IsEnd can
            /// read it without a key check.
            /// </summary>
            Dictionary<char, int> weights;
            int weightSum;

            public MarkovNode()
            {
                weights = new Dictionary<char, int>();
                weights['\0'] = 0;
                weightSum = 0;
            }

            public void Add(int w, char c)
            {
                if (!weights.ContainsKey(c))
                    weights[c] = 0;

                weights[c] += w;
                weightSum += w;
            }

            public void Add(char c)
            {
                if (!weights.ContainsKey(c))
                    weights[c] = 0;

                weights[c] += 1;
                weightSum += 1;
            }

            public char Next(bool canEnd = true)
            {
                Random rand = World.instance.deterministicRandom;

                // When an end isn't allowed, the end weight is taken out of the range and skipped
                // in the walk. For example, with weights a:3, b:1 and '\0':2, enumerated with a
                // before b, the index falls in [0,4): values 0 to 2 pick a and 3 picks b.
                int index = canEnd ? rand.Next(weightSum) : rand.Next(weightSum - weights['\0']);
                int sum = 0;

                foreach (KeyValuePair<char, int> weight in weights)
                {
                    if (!canEnd && weight.Key == '\0')
                        continue;

                    sum += weight.Value;
                    if (index < sum)
                        return weight.Key;
                }

                // Reached when ending isn't allowed and the node holds only the end weight:
                // Next(0) gives 0, and no other weight matches.
                Debug.LogError("Markov chain broke");
                return '\0';
            }

            public bool IsEnd()
            {
                return weights['\0'] > 0;
            }
        }

        Dictionary< string, MarkovNode > markov;
        TextInfo textInfo;

        public void Init()
        {
            textInfo = new CultureInfo(language, false).TextInfo;

            markov = new Dictionary<string, MarkovNode>();

            foreach (string str in trainingNames)
            {
                string substr = string.Empty;
                for (int i = 0; i < str.Length; i++)
                {
                    // The context is up to order characters before position i. For example, with
                    // order 2, "Avon" records "" to A, "A" to v, "Av" to o and "vo" to n, and the
                    // line after the loop records "on" to '\0'.
                    substr = str.Substring(Mathf.Max(i - order, 0), Math.Min(i, order));
                    if (!markov.ContainsKey(substr))
                        markov[substr] = new MarkovNode();

                    markov[substr].Add(str[i]);
                }

                substr = str.Substring(Mathf.Max(str.Length - order, 0), Math.Min(str.Length, order));
                if (!markov.ContainsKey(substr))
                    markov[substr] = new MarkovNode();

                markov[substr].Add('\0');
            }
        }

        public string Generate()
        {
            if (markov == null)
                Init();

            string current = string.Empty;
            Text sb = new Text();

            // The loop also stops when the current context never occurred in training.
            while (markov.ContainsKey(current) && sb.Length < hardMaxLength)
            {
                // Past softMaxLength, generation stops as soon as the current context can end a
                // name.
                if (sb.Length >= softMaxLength && markov[current].IsEnd())
                    break;

                char next = markov[current].Next(sb.Length >= minLength);
                if (next == '\0')
                    break;

                sb.Append(next);
                // The next context is the last order characters built so far, which matches how
                // Init keyed the nodes.
                current = sb.ToString().Substring(Mathf.Max(sb.Length - order, 0), Math.Min(sb.Length, order));
            }

            // At the hard cutoff, a lone trailing letter after a space is dropped together with
            // the space, so "Port A" becomes "Port".
            if (sb.Length >= hardMaxLength && sb[sb.Length - 2] == ' ')
            {
                sb.Remove(sb.Length - 2, 2);
            }


            string name = sb.ToString();
            string testName = name.ToLower();

            // The lower-cased name is matched case-sensitively, so only forbidden entries written
            // in lower case can match.
            if (forbiddenPhrases.Any(p => testName.Contains(p))
                || forbiddenLastWords.Contains(testName.Split(' ').Last()))
            {
                // Generates again recursively until a name passes; only the accepted name is
                // title-cased.
                name = Generate();
            }

            return textInfo.ToTitleCase(name);
        }
    }
}

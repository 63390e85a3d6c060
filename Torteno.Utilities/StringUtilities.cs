using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Torteno.Utilities
{
    /// <summary>
    /// String manipulation utility methods.
    /// </summary>
    public class StringUtilities
    {
        #region Properties

        /// <summary>
        /// Rules to pluralize a string.
        /// </summary>
        protected static Regex[] pluralizeRules = new Regex[]
        {
            new Regex("(m)an$",                 RegexOptions.IgnoreCase),   //man -> men
            new Regex("(pe)rson$",              RegexOptions.IgnoreCase),   //person -> people
            new Regex("(child)$",               RegexOptions.IgnoreCase),   //child -> children

            new Regex("^(ox)$",                 RegexOptions.IgnoreCase),   //ox -> oxen

            new Regex("(ax|test)is$",           RegexOptions.IgnoreCase),   //axis -> axes, testis -> testes
            new Regex("(octop|vir)us$",         RegexOptions.IgnoreCase),   //octopus -> octopi, virus -> viri
            new Regex("(alias|status)$",        RegexOptions.IgnoreCase),   //alias -> aliases
            new Regex("(bu)s$",                 RegexOptions.IgnoreCase),   //bus -> buses
            new Regex("(buffal|tomat|potat)o$", RegexOptions.IgnoreCase),   //buffalo -> buffaloes, potato -> potatoes
            new Regex("([ti])um$",              RegexOptions.IgnoreCase),   //datum -> data
            new Regex("sis$",                   RegexOptions.IgnoreCase),   //basis -> bases, 
            new Regex("(?:([^f])fe|([lr])f)$",  RegexOptions.IgnoreCase),   //half -> halves, safe -> saves, wife -> wives
            new Regex("(hive)$",                RegexOptions.IgnoreCase),   //hive -> hives
            new Regex("([^aeiouy]|qu)y$",       RegexOptions.IgnoreCase),   //spy -> spies
            new Regex("(matr|vert|ind)ix|ex$",  RegexOptions.IgnoreCase),   //(matrix -> matrices), (index -> indices)
            new Regex("(x|ch|ss|sh)$",          RegexOptions.IgnoreCase),   //(fix -> fixes), (arch -> arches), (bass -> basses), (marsh > marshes)
            new Regex("([m|l])ouse$",           RegexOptions.IgnoreCase),   //(mouse -> mice), (louse -> lice)
            new Regex("(quiz)$",                RegexOptions.IgnoreCase),   //(quiz -> quizzes)

            new Regex("s$",                     RegexOptions.IgnoreCase),   //(foos -> foos)
            new Regex("$",                      RegexOptions.IgnoreCase)    //(foo -> foos)
        };

        /// <summary>
        /// Rules to singularize a string.
        /// </summary>
        protected static Regex[] singularizeRules = new Regex[]
        {
            new Regex("(m)en$",                         RegexOptions.IgnoreCase),   //men -> man
            new Regex("(pe)ople$",                      RegexOptions.IgnoreCase),   //people -> person
            new Regex("(child)ren$",                    RegexOptions.IgnoreCase),   //children -> child

            new Regex("([ti])a$",                       RegexOptions.IgnoreCase),   //(data -> datum), (media -> medium)
            new Regex("((a)naly|(b)a|(d)iagno|(p)arenthe|(p)rogno|(s)ynop|(t)he)ses$",RegexOptions.IgnoreCase),    //(analyses -> analysis), (diagnoses -> diagnosis), (parentheses -> parenthesis), (prognoses -> prognosis), (synopses -> synopsis), (theses -> thesis)
            new Regex("(hive)s$",                       RegexOptions.IgnoreCase),   //(hives -> hive)
            new Regex("(tive)s$",                       RegexOptions.IgnoreCase),   //(archives -> archive)
            new Regex("([lr])ves$",                     RegexOptions.IgnoreCase),   //(halves -> half), (selves -> self)
            new Regex("([^fo])ves$",                    RegexOptions.IgnoreCase),   //(knives -> knife)
            new Regex("(s)eries$",                      RegexOptions.IgnoreCase),   //(series -> series)
            new Regex("(m)ovies$",                      RegexOptions.IgnoreCase),   //(movies -> movie)
            new Regex("([^aeiouy]|qu)ies$",             RegexOptions.IgnoreCase),   //(ponies -> pony)
            new Regex("(x|ch|ss|sh)es$",                RegexOptions.IgnoreCase),   //(bushes -> bush), (churches -> church), (dresses -> dress), (fixes -> fix)
            new Regex("([m|l])ice$",                    RegexOptions.IgnoreCase),   //(lice -> louse), (mice -> mouse)
            new Regex("(bus)es$",                       RegexOptions.IgnoreCase),   //(buses -> bus)
            new Regex("(shoe)s$",                       RegexOptions.IgnoreCase),   //(shoes -> shoe)
            new Regex("(o)es$",                         RegexOptions.IgnoreCase),   //(heroes -> hero)
            new Regex("(cris|ax|test)es$",              RegexOptions.IgnoreCase),   //(crises -> crisis), (testes -> testis)
            new Regex("(octop|vir)i$",                  RegexOptions.IgnoreCase),   //(octopi -> octopus), (viri -> virus)
            new Regex("(alias|status)es$",              RegexOptions.IgnoreCase),   //(statuses -> status), (aliases -> alias)
            new Regex("^(ox)en",                        RegexOptions.IgnoreCase),   //(oxen -> ox)
            new Regex("(vert|ind)ices$",                RegexOptions.IgnoreCase),   //(indices -> index), (vertices -> vertex)
            new Regex("(matr)ices$",                    RegexOptions.IgnoreCase),   //(matrices -> matrix)
            new Regex("(quiz)zes$",                     RegexOptions.IgnoreCase),   //(quizzes -> quiz)

            new Regex("s$",                             RegexOptions.IgnoreCase)    //baseballs -> baseball, sticks -> stick, foobars -> foobar
        };

        /// <summary>
        /// Pluralization replacement patterns
        /// </summary>
        protected static string[] pluralizeReplacementPatterns = new string[]
        {
            "$1en",
            "$1ople",
            "$1ren",

            "$1en",

            "$1es",
            "$1i",
            "$1es",
            "$1ses",
            "$1oes",
            "$1a",
            "ses",
            "$1$2ves",
            "$1s",
            "$1ies",
            "$1ices",
            "$1es",
            "$1ice",
            "$1zes",

            "s",
            "s"
        };

        /// <summary>
        /// Singularization replacement patterns
        /// </summary>
        protected static string[] singularizeReplacementPatterns = new string[]
        {
            "$1an",
            "$1rson",
            "$1",

            "$1um",

            "$1sis",
            "$1",
            "$1",
            "$1f",
            "$1fe",
            "$1eries",
            "$1ovie",
            "$1y",
            "$1",
            "$1ouse",
            "$1",
            "$1",
            "$1",
            "$1is",
            "$1us",

            "$1",
            "$1",
            "$1ex",
            "$1ix",
            "$1",

            ""
        };

        #endregion

        #region Methods

        /// <summary>
        /// Apply pluralization rules to a singular string.
        /// </summary>
        /// <param name="stringToPluralize">Single string to pluralize.</param>
        /// <returns>A pluralized version of the input string.</returns>
        /// <example>
        /// Given the string "person", it returns "people".
        /// Given the string "foobar", it returns "foobars".
        /// </example>
        public static string Pluralize(string stringToPluralize)
        {
            // Rules are tried in array order and the first match wins, so the specific rules must
            // stay ahead of the general "s$" and "$" rules at the end. Each rule's replacement
            // sits at the same index in pluralizeReplacementPatterns, so inserting or removing a
            // rule means editing both arrays at the same position.
            for (int i = 0; i < pluralizeRules.Length; i++)
            {
                // Because every rule is compiled with IgnoreCase, "MAN" matches the same rule as
                // "man". The literal text in the replacement keeps its own case, so "MAN" becomes
                // "MEn".
                if (pluralizeRules[i].IsMatch(stringToPluralize))
                {
                    // Replace rewrites every match of the rule, but all rules but one are anchored
                    // at the end, so only the word ending changes. For example, "person" matches
                    // "(pe)rson$" and "$1ople" turns it into "people".
                    return pluralizeRules[i].Replace(stringToPluralize, pluralizeReplacementPatterns[i]);
                }
            }

            //Should never hit because there is a catch-all rule to add 's' to the end of the word,
            //but include this just in case
            throw new ArgumentException("Unable to match the input string to any pluralization rules.");
        }

        /// <summary>
        /// Apply singularization rules to a plural string.
        /// </summary>
        /// <param name="stringToSingularize">Plural string to singularize.</param>
        /// <returns>A singular version of the input string.</returns>
        /// <example>
        /// Given the string "people", it returns "person".
        /// Given the string "foobars", it returns "foobar".
        /// </example>
        public static string Singularize(string stringToSingularize)
        {
            // This works like Pluralize. The rules are paired by index with
            // singularizeReplacementPatterns, and the first match wins, so "s$" has to stay last.
            // Unlike the plural list there is no catch-all "$" rule, so any word that does not
            // match one of the rules reaches the throw below.
            for (int i = 0; i < singularizeRules.Length; i++)
            {
                // Matching ignores case, and the rules run in order. For example, "statuses" hits
                // "(x|ch|ss|sh)es$" before the "(alias|status)es$" rule, which gives "status" as
                // expected. The "men" rule is first, so "women" gives "woman".
                if (singularizeRules[i].IsMatch(stringToSingularize))
                {
                    // For example, "halves" matches "([lr])ves$" with $1 = "l", and "$1f" turns it
                    // into "half".
                    return singularizeRules[i].Replace(stringToSingularize, singularizeReplacementPatterns[i]);
                }
            }

            //Thrown when the input does not match any rule, e.g. a word that does not end in 's'
            throw new ArgumentException("Unable to match the input string to any singularization rules.");
        }

        /// <summary>
        /// Turns a PascalCased string into words by adding spaces between the uppercase letters.
        /// </summary>
        /// <param name="pascalCasedString">The pascal cased string to transform.</param>
        /// <returns>The string, with spaces inserted before capital letters.</returns>
        public static string DePascalCase(string pascalCasedString)
        {
            // The first character is copied as it is and never gets a space before it, so
            // "PascalCase" gives "Pascal Case" and not " Pascal Case". An empty string makes
            // Substring(0, 1) throw, and so does a null string.
            StringBuilder sb = new StringBuilder(pascalCasedString.Substring(0, 1));

            foreach (char c in pascalCasedString.Substring(1).ToCharArray())
            {
                // Each uppercase letter gets its own space, so a run of capitals is split letter
                // by letter. For example, "XMLFile" gives "X M L File".
                if (Char.IsUpper(c))
                {
                    sb.Append(" ");
                }

                sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Removes intermittent spaces and capitalizes the first character of the string, and each space-separated string.
        /// </summary>
        /// <param name="input">The string to be pascal cased.</param>
        /// <returns>A properly PascalCased version of the passed-in string.</returns>
        public static string PascalCase(string input)
        {
            // Only the first character is forced to upper case. The rest of each word keeps its
            // casing, and an empty or null input throws here.
            StringBuilder sb = new StringBuilder(input.Substring(0, 1).ToUpper());
            bool capitalize = false;

            foreach (char c in input.Substring(1).ToCharArray())
            {
                // Spaces are dropped rather than copied, so "foo bar" gives "FooBar". Several
                // spaces in a row act as one, and a trailing space leaves nothing behind.
                if (c == ' ')
                {
                    capitalize = true;
                }
                else if (capitalize == true)
                {
                    // Only the character right after one or more spaces is made upper case. For
                    // example, "hello  world" gives "HelloWorld".
                    sb.Append(Char.ToUpper(c));
                    capitalize = false;
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        #endregion Methods
    }
}

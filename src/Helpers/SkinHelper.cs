/*
 * Maps a skin name, taken from a "Skin" cookie or else from the loaded settings, to colours. Every
 * method but GetSkin parses its string with Enum.Parse against the Skin enum, so a name that is
 * not a Skin member throws before any switch runs, and the match is case-sensitive. GetSkinColor
 * gives a System.Drawing colour. The two GetVariables methods give placeholder/value pairs whose
 * keys are wrapped in @@@. GetSkin supplies the string that the other three take.
 */
using System;
using System.Collections.Generic;
using System.Web;
using LiteBlog.Common.Entities;

namespace MvcLiteBlog.Helpers
{
    internal class SkinHelper
    {
        /// <summary>
        /// Returns an RGB colour for the four handled skins. A string that parses to a value none
        /// of the cases match falls through to white; an example is a numeric string such as "9",
        /// which Enum.Parse accepts.
        /// </summary>
        internal static System.Drawing.Color GetSkinColor(String skin)
        {
            var result = (Skin) Enum.Parse(typeof (Skin), skin);

            switch (result)
            {
                case Skin.Red:
                    // Same colour as the #ED1C24 primary in the variable lists: ED=237, 1C=28,
                    // 24=36.
                    return System.Drawing.Color.FromArgb(237, 28, 36);
                case Skin.Green:
                    return System.Drawing.Color.FromArgb(0, 158, 73);
                case Skin.Blue:
                    return System.Drawing.Color.FromArgb(0, 112, 187);
                case Skin.Grey:
                    return System.Drawing.Color.FromArgb(128, 128, 128);
            }

            return System.Drawing.Color.White;
        }

        /// <summary>
        /// Builds the primary and hover pairs used for the blog pages. Each primary hex value
        /// equals the RGB triple in GetSkinColor; for example, Green's #009E49 is 0,158,73.
        /// </summary>
        internal static List<KeyValuePair<String, String>> GetVariablesForBlog(String skin)
        {
            var result = (Skin)Enum.Parse(typeof(Skin), skin);
            var variables = new List<KeyValuePair<String, String>>();

            switch (result)
            {
                case Skin.Red:
                    variables.Add(new KeyValuePair<String, String>("@@@primary@@@", "#ED1C24"));
                    variables.Add(new KeyValuePair<String, String>("@@@hover@@@", "yellow"));

                    break;
                case Skin.Green:
                    variables.Add(new KeyValuePair<String, String>("@@@primary@@@", "#009E49"));
                    variables.Add(new KeyValuePair<String, String>("@@@hover@@@", "lawngreen"));

                    break;
                case Skin.Blue:
                    variables.Add(new KeyValuePair<String, String>("@@@primary@@@", "#0070BB"));
                    variables.Add(new KeyValuePair<String, String>("@@@hover@@@", "lightblue"));

                    break;
                case Skin.Grey:
                    variables.Add(new KeyValuePair<String, String>("@@@primary@@@", "#808080"));
                    variables.Add(new KeyValuePair<String, String>("@@@hover@@@", "silver"));

                    break;
                // Reached only for a parsed value outside the four cases. It repeats the Green
                // pairs, while GetSkinColor gives white for the same input.
                default:
                    variables.Add(new KeyValuePair<String, String>("@@@primary@@@", "#009E49"));
                    variables.Add(new KeyValuePair<String, String>("@@@hover@@@", "lawngreen"));

                    break;
            }

            return variables;
        }

        /// <summary>
        /// Admin variant with the same primary and hover values as GetVariablesForBlog for each
        /// skin, plus border, alternate and dark. Every branch adds five pairs in the same key
        /// order.
        /// </summary>
        internal static List<KeyValuePair<String, String>> GetVariablesForAdmin(String skin)
        {
            var result = (Skin)Enum.Parse(typeof(Skin), skin);
            var variables = new List<KeyValuePair<String, String>>();

            switch (result)
            {
                case Skin.Red:
                    variables.Add(new KeyValuePair<String, String>("@@@primary@@@", "#ED1C24"));
                    variables.Add(new KeyValuePair<String, String>("@@@hover@@@", "yellow"));
                    variables.Add(new KeyValuePair<String, String>("@@@border@@@", "red"));
                    variables.Add(new KeyValuePair<String, String>("@@@alternate@@@", "lightcoral"));
                    variables.Add(new KeyValuePair<String, String>("@@@dark@@@", "yellow"));

                    break;
                case Skin.Green:
                    variables.Add(new KeyValuePair<String, String>("@@@primary@@@", "#009E49"));
                    variables.Add(new KeyValuePair<String, String>("@@@hover@@@", "lawngreen"));
                    variables.Add(new KeyValuePair<String, String>("@@@border@@@", "#44bb44"));
                    variables.Add(new KeyValuePair<String, String>("@@@alternate@@@", "lightgreen"));
                    variables.Add(new KeyValuePair<String, String>("@@@dark@@@", "green"));

                    break;
                case Skin.Blue:
                    variables.Add(new KeyValuePair<String, String>("@@@primary@@@", "#0070BB"));
                    variables.Add(new KeyValuePair<String, String>("@@@hover@@@", "lightblue"));
                    variables.Add(new KeyValuePair<String, String>("@@@border@@@", "blue"));
                    variables.Add(new KeyValuePair<String, String>("@@@alternate@@@", "lightblue"));
                    variables.Add(new KeyValuePair<String, String>("@@@dark@@@", "navy"));

                    break;
                case Skin.Grey:
                    variables.Add(new KeyValuePair<String, String>("@@@primary@@@", "#808080"));
                    variables.Add(new KeyValuePair<String, String>("@@@hover@@@", "silver"));
                    variables.Add(new KeyValuePair<String, String>("@@@border@@@", "darkgray"));
                    variables.Add(new KeyValuePair<String, String>("@@@alternate@@@", "lightgray"));
                    variables.Add(new KeyValuePair<String, String>("@@@dark@@@", "darkgray"));

                    break;
                // Same fallback as the blog list: the full Green set.
                default:
                    variables.Add(new KeyValuePair<String, String>("@@@primary@@@", "#009E49"));
                    variables.Add(new KeyValuePair<String, String>("@@@hover@@@", "lawngreen"));
                    variables.Add(new KeyValuePair<String, String>("@@@border@@@", "#44bb44"));
                    variables.Add(new KeyValuePair<String, String>("@@@alternate@@@", "lightgreen"));
                    variables.Add(new KeyValuePair<String, String>("@@@dark@@@", "green"));

                    break;
            }

            return variables;
        }

        /// <summary>
        /// Returns the skin for the current request: the value of a "Skin" cookie when one is
        /// present and non-empty, otherwise the Skin from the loaded settings.
        /// </summary>
        internal static String GetSkin()
        {
            var skin = String.Empty;
            // HttpContext.Current is null outside a request, and then the cookie step is skipped
            // and the settings value is used.
            if (HttpContext.Current != null)
            {
                var request = HttpContext.Current.Request;
                if (request != null && request.Cookies != null)
                {
                    var cookie = request.Cookies["Skin"];
                    if (cookie != null)
                    {
                        skin = cookie.Value;
                    }
                }
            }

            // An empty cookie value counts as no cookie, so it also falls back to the settings
            // value.
            if (String.IsNullOrEmpty(skin))
            {
                // A new SettingsComp is created and loaded on each call that reaches this line.
                skin = new LiteBlog.Components.SettingsComp().Load().Skin;
            }

            return skin;
        }

    }
}

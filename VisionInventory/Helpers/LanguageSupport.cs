/*
 * Keeps one shared list of the UI languages, each with a display name and a short code, and
 * derives the list of codes from it.
 */
using System.Collections.Generic;
using System.Linq;
using VisionInventory.Models;

namespace VisionInventory.Helpers
{
    /// <summary>
    /// The languages the app's resx files provide.
    /// </summary>
    public class LanguageSupport
    {
        private static readonly LanguageSupport instance = new LanguageSupport();
        private LanguageSupport() { }
        public static LanguageSupport Instance { get { return instance; } }

        public List<LanguageModel> LanguageList { get; } = new List<LanguageModel>
        {
            new LanguageModel { DisplayName = "English", ShortName = "en" },
            new LanguageModel { DisplayName = "한국어", ShortName = "ko" }
        };

        /// <summary>
        /// Rebuilt on every read, in list order, giving ["en", "ko"].
        /// </summary>
        public List<string> LanguageListShort => LanguageList.Select(l => l.ShortName).ToList();
    }
}

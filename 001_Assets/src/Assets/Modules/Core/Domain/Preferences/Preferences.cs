/*
 * Groups preferences into one value object so that Save writes each of them in list order.
 */
using System.Collections.Generic;
using CSharpFunctionalExtensions;

namespace Modules.Core.Domain.Preferences
{
    public abstract class Preferences : ValueObject
    {
        public abstract IReadOnlyList<Preference> AllPreferences { get; }

        public void Save()
        {
            foreach (var preference in AllPreferences) preference.Save();
        }
    }
}

/*
 * An immutable list of course audio clips built from the API response. Each clip and the list
 * compare by value, so two Audios are equal when they hold equal clips in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using CSharpFunctionalExtensions;

namespace Models.Courses.Parameter
{
    public class Audios : ValueObject
    {
        public IReadOnlyList<Audio> AllAudios { get; }

        /// <summary>
        /// False for Default, which holds an empty array.
        /// </summary>
        public bool HasAudio => AllAudios.Count > 0;

        public class Audio : ValueObject
        {
            public string Name { get; }
            public string Url { get; }

            /// <summary>
            /// The constructor is private, so clips come only from FromAudioResponse.
            /// </summary>
            private Audio(string name, string url)
            {
                Name = name;
                Url = url;
            }

            public static Audio FromAudioResponse(APICourses.ParameterResponse.AudiosResponse.AudioResponse audioResponse) => new Audio(
                name: audioResponse.Name,
                url: audioResponse.Url
            );

            protected override IEnumerable<object> GetEqualityComponents()
            {
                yield return Name;
                yield return Url;
            }
        }

        private Audios(IReadOnlyList<Audio> audios)
        {
            AllAudios = audios;
        }

        /// <summary>
        /// ToArray copies the mapped clips, so later changes to the response's list do not reach
        /// this object.
        /// </summary>
        public static Audios FromAudiosResponse(APICourses.ParameterResponse.AudiosResponse audiosResponse) => new Audios(
            audiosResponse.AllAudios.Select(Audio.FromAudioResponse).ToArray()
        );

        /// <summary>
        /// A new empty instance on each read; it equals any other Audios without clips.
        /// </summary>
        public static Audios Default => new Audios(new Audio[]{});

        protected override IEnumerable<object> GetEqualityComponents()
        {
            // Yields the clips in order, so the same clips in a different order are unequal.
            foreach (var audio in AllAudios)
            {
                yield return audio;
            }
        }
    }
}

/*
 * Wraps the videos of a course parameter response as an immutable list with lookup by name.
 * Equality runs over the videos in list order.
 */
using System.Collections.Generic;
using System.Linq;
using CSharpFunctionalExtensions;

namespace Models.Courses.Parameter
{
    public class Videos : ValueObject
    {
        public IReadOnlyList<Video> AllVideos { get; }
        /// <summary>
        /// A new array of URLs is built on each read, in the same order as AllVideos.
        /// </summary>
        public IReadOnlyList<string> VideoPaths => AllVideos.Select(video => video.Url).ToArray();

        /// <summary>
        /// Returns the first video with this exact name, or null when none matches.
        /// </summary>
        public Video GetVideo(string name) => AllVideos.FirstOrDefault(video => video.Name == name);

        /// <summary>
        /// True when at least one video has the name; duplicate names are not rejected.
        /// </summary>
        public bool HasVideoWithName(string name) => AllVideos.Count(video => video.Name == name) > 0;

        /// <summary>
        /// A single named video, equal to another only when both name and URL match.
        /// </summary>
        public class Video : ValueObject
        {
            public string Name { get; }
            public string Url { get; }

            private Video(string name, string url)
            {
                Name = name;
                Url = url;
            }

            public static Video FromVideoResponse(APICourses.ParameterResponse.VideosResponse.VideoResponse videoResponse) => new Video(
                name: videoResponse.Name,
                url: videoResponse.Url
            );

            protected override IEnumerable<object> GetEqualityComponents()
            {
                yield return Name;
                yield return Url;
            }
        }

        private Videos(IReadOnlyList<Video> videos)
        {
            AllVideos = videos;
        }

        public static Videos FromVideosResponse(APICourses.ParameterResponse.VideosResponse videosResponse) => new Videos(
            videosResponse.AllVideos.Select(Video.FromVideoResponse).ToArray()
        );

        /// <summary>
        /// Empty list, so HasVideo is false and GetVideo returns null for any name.
        /// </summary>
        public static Videos Default => new Videos(new Models.Courses.Parameter.Videos.Video[]{});

        public bool HasVideo => AllVideos.Count > 0;

        /// <summary>
        /// Yields the videos in order, so the same videos in a different order are not equal.
        /// </summary>
        protected override IEnumerable<object> GetEqualityComponents()
        {
            foreach (var video in AllVideos)
            {
                yield return video;
            }
        }
    }
}

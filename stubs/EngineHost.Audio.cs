// Stand-in host hook for the audio stand-in (not Unity API): lets the console host report which clips were started.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Names of the clips AudioSources started since the last call, in order.</summary>
        public static List<string> TakeStartedClips()
        {
            var clips = new List<string>(AudioSource.StartedClips);
            AudioSource.StartedClips.Clear();
            return clips;
        }
    }
}

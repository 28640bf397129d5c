/*
 * Declares a search-request callback and members for naming recordings to open and reaching
 * recorder settings.
 */
using System.Collections.Generic;
using FVRecorder;

namespace FVRecorder
{
    public delegate void SearchRequested(object sender,SearchInfoArgs e);

    public interface RecordingOpener
    {
        string RecordingToOpen { get; set; }
        List<string> RecordingsToOpen { get; set; }
        FVRegistry RecSettings { get; }
    }
}

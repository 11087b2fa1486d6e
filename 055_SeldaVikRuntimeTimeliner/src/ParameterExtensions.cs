/*
 * Turns a string node parameter into a choice list of the clip manager's tracks.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using SeldaVik.API;
    using SeldaVik.Runtime;
    using SeldaVik.Runtime.Timeliner;

    public static class ParameterExtensions
    {
        public static SeldaVik.API.INodeParameter<string> AsClipList(this SeldaVik.API.INodeParameter<string> parameter, ClipManagerBase clipManager)
        {
            // The lambda calls GetTracks each time it runs, so the choices are the track ids and
            // "group-track" labels present at that moment, not when AsClipList was called.
            ParameterExtensionMethods.SetAsKeyedChoice(parameter, () =>
            {
                return clipManager.GetTracks();
            });
            // The same parameter is returned so calls can be chained.
            return parameter;
        }
    }
}

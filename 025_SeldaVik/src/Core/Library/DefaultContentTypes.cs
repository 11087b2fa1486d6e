using System;

namespace SeldaVik.Core.Library
{
    /// <summary>
    /// The content types that every library knows: raw bytes and text.
    /// </summary>
    public static class DefaultContentTypes
    {
        public static readonly Guid Binary = new Guid("D00F4E6E-F7E9-43D7-A5F8-F47219C0B11C");

        public static readonly Guid Text = new Guid("E3F9B657-4736-4749-BF1F-9C9B74BB3469");
    }
}

/*
 * Enumerates six content kinds; Progress, being zero, is the default value.
 */
using System;

namespace SeldaVik.Runtime
{
    public enum ContentAttributeType
    {
        Progress, 
        Label,
        Notification,
        Texture,
        Choice,
        Custom
    }
}

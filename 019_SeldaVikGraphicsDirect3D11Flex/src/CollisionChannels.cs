/*
 * Gives a collision object eight on/off channels and packs them into one integer. All eight start
 * enabled, and each has a named property for editing. Phase sets one bit per enabled channel in
 * bits 24 to 31, leaving the low bits free, and CollisionObject.Flags ORs those low bits with a
 * shape type.
 */
using SeldaVik.Core.Attributes;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class CollisionChannels
    {
        /// <summary>
        /// Backing store for the eight Channel properties; index i is channel i, and Phase reads it
        /// in index order.
        /// </summary>
        bool[] channels = new bool[8];

        public CollisionChannels()
        {
            // Every channel starts enabled, so a new instance's Phase has all eight high bits set.
            for (int i = 0; i < 8; ++i)
                this.channels[i] = true;
        }

        [Name("Collision Channel 0")]
        public bool Channel0 { get { return this.channels[0]; } set { this.channels[0] = value; } }

        [Name("Collision Channel 1")]
        public bool Channel1 { get { return this.channels[1]; } set { this.channels[1] = value; } }

        [Name("Collision Channel 2")]
        public bool Channel2 { get { return this.channels[2]; } set { this.channels[2] = value; } }

        [Name("Collision Channel 3")]
        public bool Channel3 { get { return this.channels[3]; } set { this.channels[3] = value; } }

        [Name("Collision Channel 4")]
        public bool Channel4 { get { return this.channels[4]; } set { this.channels[4] = value; } }

        [Name("Collision Channel 5")]
        public bool Channel5 { get { return this.channels[5]; } set { this.channels[5] = value; } }

        [Name("Collision Channel 6")]
        public bool Channel6 { get { return this.channels[6]; } set { this.channels[6] = value; } }

        [Name("Collision Channel 7")]
        public bool Channel7 { get { return this.channels[7]; } set { this.channels[7] = value; } }

        /// <summary>
        /// Derived from the channel array on each read, so it never goes stale.
        /// </summary>
        [Ignore]
        public int Phase
        {
            get
            {
                int phase = 0;
                // Channel 0 maps to bit 24 and each later channel to the next bit up. With only
                // channels 0 and 2 enabled the result is 0x1000000 | 0x4000000 = 0x5000000.
                int bit = 0x1000000;
                for (int i = 0; i < 8; ++i)
                {
                    if (this.channels[i])
                    {
                        phase |= bit;
                    }
                    // After channel 7 the value is bit 31, so the int is negative whenever channel
                    // 7 is enabled; with all eight enabled Phase is 0xFF000000 read as a signed
                    // int.
                    bit *= 2;
                }
                return phase;
            }
        }
    }
}

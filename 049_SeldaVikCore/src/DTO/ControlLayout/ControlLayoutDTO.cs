/*
 * Json.NET data shapes for a saved control layout: grid snap values, a layout id, and one entry
 * per node holding its id with its position and size in integer units.
 */
using Newtonsoft.Json;
using System;

namespace SeldaVik.Core.DTO.ControlLayout
{
        [JsonObject(Id = "Patchlayout")]
        public class ControlLayoutDTO
        {

            public int GridSnapSize;

            public int GridSnapSpacingX;

            public int GridSnapSpacingY;

            public Guid Id;

            public ControlLayoutNodeDTO[] Nodes;
        }


        [JsonObject(Id = "Node")]
        public class ControlLayoutNodeDTO
    {
            public Guid Id;
            public int X;
            public int Y;

            public int SizeX;
            public int SizeY;
        }
    
}

/*
 * Holds field-only descriptors for patch graph edits: creating, deleting and moving nodes,
 * creating and deleting links, and setting, exposing or unexposing parameters and scripts. Each
 * one carries the PatchId of its target patch. GraphCommands builds these from OffsetObjectArray
 * extension readers and then acts on the patch with that id.
 */
using System;

namespace SeldaVik.Core.Commands.DTO
{
    public class PatchDescriptorDTOs
    {
        
        public class CreateNode
        {
            public Guid PatchId;
            public Guid NodeId;
            public string SystemName;
            public int X;
            public int Y;
            
            /// <summary>
            /// Defaults to an empty array, so GraphCommands.AddNode can run Select over it without
            /// a null check when no type arguments are sent.
            /// </summary>
            public string[] TypeArguments = new string[0];

            /// <summary>
            /// Also empty by default. AddNode passes it on unchanged to
            /// NodeInstanceCreationArguments.
            /// </summary>
            public string[] OtherArguments = new string[0];
        }

        public class DeleteNode
        {
            public Guid PatchId;
            public Guid NodeId;
        }

        public class MoveNode
        {
            public Guid PatchId;
            public Guid NodeId;
            public int X;
            public int Y;
        }

        /// <summary>
        /// A link is named by its two end nodes and the pin name on each. Pin1 belongs to NodeId1
        /// and Pin2 to NodeId2, so swapping a pair changes which end is which.
        /// </summary>
        public class CreateLink
        {
            public Guid PatchId;
            public Guid NodeId1;
            public Guid NodeId2;
            public string Pin1;
            public string Pin2;
        }

        /// <summary>
        /// Uses the same four fields as CreateLink, because removal first finds the existing link
        /// from the two pins.
        /// </summary>
        public class DeleteLink
        {
            public Guid PatchId;
            public Guid NodeId1;
            public Guid NodeId2;
            public string Pin1;
            public string Pin2;
            
        }

        public class SetParameter
        {
            public Guid PatchId;
            public Guid NodeId;
            public string ParameterName;
            public string ParameterData;
        }

        public class ExposeParameter
        {
            public Guid PatchId;
            public Guid NodeId;
            public string  ParameterName;
        }

        public class UnexposeParameter
        {
            public Guid PatchId;
            public Guid NodeId;
            public string ParameterName;
        }
        public class SetScript
        {
            public Guid PatchId;
            public Guid NodeId;
            public string Script;
        }
      
      
        
    }
}

/*
 * Groups sealed, field-only records for clip edits: creating, renaming and deleting groups, and
 * creating, renaming and deleting the clips inside them. A group is named by its Guid alone. A
 * clip is named by its own Guid together with the group Guid.
 */
using System;

namespace SeldaVik.Core.Commands.DTO
{
    public class ClipDescriptorDTOs
    {
         public sealed class CreateGroup
        {
            public Guid GroupId;
            public string Name;
        }
        
        public sealed class RenameGroup
        {
            public Guid GroupId;
            public string Name;
        }
        
        public sealed class DeleteGroup
        {
            public Guid GroupId;
        }

         public sealed class CreateClip
         {
             public Guid GroupId;
 
             /// <summary>
             /// A clip is found through both this ClipId and the GroupId of the group that holds
             /// it.
             /// </summary>
             public Guid ClipId;
 
             public string TypeName;
             public bool PreferBezier;
            public string Name;
         }
        
        public sealed class RenameClip
        {
            public Guid GroupId;
            public Guid ClipId;
            public string Name;
        }
        
        public sealed class DeleteClip
        {
            public Guid GroupId;
            public Guid ClipId;
        }

    }
}

/*
 * Nests two plain holders: one carries a user name, the other an integer user id.
 */
using SeldaVik.Core.Collections;

namespace SeldaVik.Core.Commands.DTO
{
    public class AppDescriptorDTO
    {
        public class UserNameDTO
        {
          
            public string Name;
        }

        public class UserIdDTO
        {
            public int Id;
        }
    }
}

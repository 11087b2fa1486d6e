/*
 * Holds one ControlLayout created with default grid settings and exposes it as MainLayout.
 */
namespace SeldaVik.Runtime.ControlLayout
{
    public class GlobalControlLayout
    {
        private ControlLayout layout;

        public GlobalControlLayout()
        {
            layout = new ControlLayout(new ControlLayoutGridSettings());
        }

        public ControlLayout MainLayout => layout;
    }
}

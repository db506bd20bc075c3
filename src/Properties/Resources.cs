/*
 * Loads the Redo bitmap by name from the assembly's embedded resources, through one
 * ResourceManager shared by every access.
 */
namespace Domain_Watcher.Properties
{
  /// <summary>
  /// Reads the images kept in Properties/Resources.resx.
  /// </summary>
  internal class Resources
  {
    private static System.Resources.ResourceManager resourceMan
      = new System.Resources.ResourceManager("Domain_Watcher.Properties.Resources", typeof(Resources).Assembly);

    internal static System.Drawing.Bitmap Redo
    {
      get { return (System.Drawing.Bitmap)resourceMan.GetObject("Redo"); }
    }
  }
}

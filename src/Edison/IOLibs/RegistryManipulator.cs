using Microsoft.Win32;

namespace IOLibs
{
    public enum RegistryAction
    {
        Read,
        Write
    }

    /// <summary>
    /// Keys returned here are not disposed; the caller owns them.
    /// </summary>
    public class RegistryManipulator
    {
        // Read öppnar nyckeln för läsning (null om den saknas), Write skapar eller öppnar den skrivbar.
        protected RegistryKey GetRegistryKey(RegistryKey root, string location, RegistryAction action)
        {
            if (action == RegistryAction.Write)
            {
                return root.CreateSubKey(location);
            }
            // Opens read-only, so writing through this key throws.
            return root.OpenSubKey(location);
        }
    }
}

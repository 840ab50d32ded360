/*
 * Reads key names from HKEY_LOCAL_MACHINE under the SBS_MANAGER_ROOT services key, opening keys
 * read-only through OpenSubKey. DoesNodeExist looks for a direct child of that key by name, and
 * the two list methods return the names of the children one level down, under the applicationName
 * subkey.
 */
namespace TalviVel.Cdp.Service
{
    using Microsoft.Win32;
    using System.Security.AccessControl;

    internal static class RegistryHelper
    {
        private const string SBS_MANAGER_ROOT = @"SYSTEM\CurrentControlSet\Services\SBSImageManager";

        public static bool DoesNodeExist(string nodeName)
        {
            // OpenSubKey returns null if the key is absent, so GetSubKeyNames throws when the image
            // manager key does not exist. The name is matched case-insensitively.
            string[] volumeNodes;
            using (RegistryKey rootVolumeKey = Registry.LocalMachine.OpenSubKey(SBS_MANAGER_ROOT))
            {
                volumeNodes = rootVolumeKey.GetSubKeyNames();
            }

            bool nodeExists = false;
            foreach (string volumeNode in volumeNodes)
            {
                if (string.Compare(volumeNode, nodeName, true) == 0)
                {
                    nodeExists = true;
                    break;
                }
            }

            return nodeExists;
        }

        public static string[] GetImageList(string applicationName)
        {
            // With applicationName "App" the opened key is SBS_MANAGER_ROOT followed by "\App";
            // the names array is returned before the using block disposes the key, and
            // GetImageSetList does the same.
            using (RegistryKey imageMgrRegKey = Registry.LocalMachine.OpenSubKey(
                string.Format(@"{0}\{1}", SBS_MANAGER_ROOT, applicationName)))
            {
                return imageMgrRegKey.GetSubKeyNames();
            }
        }

        public static string[] GetImageSetList(string applicationName)
        {
            using (RegistryKey imageMgrRegKey = Registry.LocalMachine.OpenSubKey(
                string.Format(@"{0}\{1}", SBS_MANAGER_ROOT, applicationName)))
            {
                return imageMgrRegKey.GetSubKeyNames();
            }
        }
    }
}

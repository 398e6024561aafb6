/*
 * Keeps one process-wide, ordered list of ResourceManager instances and looks up strings across
 * them in registration order, so the earliest registered manager wins when several define the same
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Resources;

namespace ObvoNix.Util
{
    public static class ResourceUtil
    {
        /// <summary>
        /// Created lazily on first access; every member goes through ResourceManagerList, never
        /// this field directly.
        /// </summary>
        static List<ResourceManager> resourceManagerList;
        private static List<ResourceManager> ResourceManagerList
        {
            get
            {
                if (resourceManagerList == null)
                {
                    resourceManagerList = new List<ResourceManager>();
                }
                return resourceManagerList;
            }
        }
        /// <summary>
        /// Adding a manager that is already listed does nothing, so it keeps its original position
        /// in the lookup order.
        /// </summary>
        public static void AddResource(ResourceManager inResourceManager)
        {
            if (!ResourceManagerList.Contains(inResourceManager))
            {
                ResourceManagerList.Add(inResourceManager);
            }
        }

        public static void RemoveResource(ResourceManager inResourceManager)
        {
            if (ResourceManagerList.Contains(inResourceManager))
            {
                ResourceManagerList.Remove(inResourceManager);
            }
        }

        /// <summary>
        /// Returns the first non-null string found; returns null when no manager is registered or
        /// none has the name.
        /// </summary>
        public static String GetString(String inName)
        {
            foreach (ResourceManager resourceManager in ResourceManagerList)
            {
                String str = resourceManager.GetString(inName);
                if (str != null)
                {
                    return str;
                }
            }
            return null;
        }
    }
}

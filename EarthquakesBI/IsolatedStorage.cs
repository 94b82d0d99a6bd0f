/*
 * Wraps the application-wide IsolatedStorageSettings store as typed reads and writes by key. A
 * read falls back to the given default when the key is absent or the stored object fails the cast
 * to T. A save overwrites or adds the key and then persists the whole store at once.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Device.Location;

namespace Earthquakes.BI
{
    public static class IsolatedStorage
    {
         public static T ReadToIsolatedStorage<T>(string key, T defaultValue)
        {
            var isolatedStorage = IsolatedStorageSettings.ApplicationSettings;

            try
            {
                if (isolatedStorage.Contains(key))
                {
                    return (T)isolatedStorage[key];
                }
            }
            catch (Exception) { }

            return defaultValue;
        }

         public static void SaveToIsolatedStorage(string key, object value)
         {
             var isolatedStorage = IsolatedStorageSettings.ApplicationSettings;

             if (isolatedStorage.Contains(key))
             {
                 isolatedStorage[key] = value;
             }
             else
             {
                 isolatedStorage.Add(key, value);
             }

             // Persists right away, so values survive even if the app ends before the store is
             // flushed.
             isolatedStorage.Save();
         }
    }
}

using System;
using System.Collections.Generic;

namespace VelriRen
{
    /// <summary>
    /// Provides an instance which will track screen names and generate a unique key
    /// for output to the swimlane.
    /// </summary>
    public class ScreenFarmControl
    {
        /// <summary>
        /// Create the control
        /// </summary>
        public ScreenFarmControl()
        {
            nameCounters = new Dictionary<string, Int32>();
        }

        private Dictionary<String, Int32> nameCounters;
        private String lastName = "";

        /// <summary>
        /// Returns the next key to the caller based on the screen name provided in the parameter
        /// </summary>
        /// <param name="screenName">The name of the current screen</param>
        public String getScreenKey(String screenName)
        {
            // Example: A, A, B, A gives A_1, A_1, B_1, A_2.
            bool repeteadName = screenName == lastName;
            lastName = screenName;
            Int32 n;
            if (nameCounters.TryGetValue(screenName, out n))
            {
                if (!repeteadName)
                {
                    n++;
                    nameCounters[screenName] = n;
                }
            }
            else
            {
                n = 1;
                nameCounters.Add(screenName, n);
            }
            return (screenName + "_" + n.ToString());
        }
    }
}

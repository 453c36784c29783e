/*
 * Maps the device's API level, read from Build.VERSION.SdkInt and converted to an int, to a fixed
 * release-name string through one switch. Any level without a case returns null.
 */
using Android.OS;
using ClassLibraryAndroid.ClassActivity;
using System;

namespace Lanrora.ConstantesGlobals
{
    class AndroidVersionName
    {
        /// <summary>
        /// Covers API levels 1 through 19 and 21 through 24. Level 20 and anything above 24 fall
        /// through to null, so callers must handle a null result. For example, a device at level 23
        /// yields "M" and one at level 28 yields null.
        /// </summary>
        public string Name()
        {
            switch (Convert.ToInt32(Build.VERSION.SdkInt))
            {
                case 1:
                    return "BASE";

                case 2:
                    return "BASE_1_1";

                case 3:
                    return "CUPCAKE";

                case 4:
                    return "DONUT";

                case 5:
                    return "ECLAIR";

                case 6:
                    return "ECLAIR_0_1";

                case 7:
                    return "ECLAIR_MR1";

                case 8:
                    return "FROYO";

                case 9:
                    return "GINGERBREAD";

                case 10:
                    return "GINGERBREAD_MR1";

                case 11:
                    return "HONEYCOMB";

                case 12:
                    return "HONEYCOMB_MR1";

                case 13:
                    return "HONEYCOMB_MR2";

                case 14:
                    return "ICE_CREAM_SANDWICH";

                case 15:
                    return "ICE_CREAM_SANDWICH_MR1";

                case 16:
                    return "JELLY_BEAN";

                case 17:
                    return "JELLY_BEAN_MR1";

                case 18:
                    return "JELLY_BEAN_MR2";

                case 19:
                    return "KITKAT";

                case 21:
                    return "LOLLIPOP";

                // Level 22 returns a mixed-case name, unlike the upper-case names of the other
                // cases, so any comparison must use it exactly as written.
                case 22:
                    return "LollipopMr1";

                case 23:
                    return "M";

                case 24:
                    return "N";
            }

            return null;
        }
    }
}

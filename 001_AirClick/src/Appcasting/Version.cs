using System;
using System.Xml;



namespace Appcasting
{
    /// <summary>
    /// Class for holding version numbers.
    /// </summary>
    internal abstract class Version : IComparable<Version>
    {
        //the version number as a string
        string VerString;

        #region Public Properties
        public abstract string Title
        {
            get;
        }

        public abstract string Location
        {
            get;
        }

        public abstract string Description
        {
            get;
        }

        public abstract DateTime PubDate
        {
            get;
        }

        public abstract UInt32 Size
        {
            get;
        }

        private bool Beta
        {
            get
            {
                if (VerString.ToLower().Contains("b"))
                    return true;
                return false;
            }
        }

        private bool Alpha
        {
            get
            {
                if (VerString.ToLower().Contains("a"))
                    return true;
                return false;
            }
        }
        #endregion

        public Version(string version)
        {
            // Null is stored as "", so ToString never returns null.
            if (version == null)
            {
                this.VerString = "";
            }
            else
            {
                this.VerString = version;
            }
        }

        public override string ToString()
        {
            return this.VerString;
        }

        //to be used by the IComparable interface
        public int CompareTo(Version other)
        {
            // other must not be null, since its ToString is called. The ordering operators below
            // likewise throw on a null operand.
            return this.CompareTo(other.ToString());
        }

        /// <summary>
        /// Makes it easier to check if one version is greater than or less than another
        /// </summary>
        /// <param name="version">Version string to compare against</param>
        /// <returns>
        /// Negative value if this version is less than the other version
        /// Zero if this version is equal to the other version
        /// Positive value if this version is greater than the other version
        /// </returns>
        public int CompareTo(string version)
        {
            //compare versions
            int ret = CompareVersion(VerString, version);
            //if the versions are the same, do an alpha and beta verson compare
            if (ret == 0) ret = AlphaBetaCompare(VerString, version, 'a');
            // Numeric parts decide first, then the alpha suffix, then the beta suffix. For
            // example, "1.2" against "1.2a3" gives 1, so a release is newer than its alpha.
            // "1.2a3" against "1.2a10" gives -1.
            if (ret == 0) ret = AlphaBetaCompare(VerString, version, 'b');
            return ret;
        }

        //compares alpha or beta
        private static int AlphaBetaCompare(string version1, string version2, char AorB)
        {
            //find the character
            int a = version1.ToLower().IndexOf(Char.ToLower(AorB));
            int b = version2.ToLower().IndexOf(Char.ToLower(AorB));
            if (a < 0 && b >= 0)
            {
                //a (or beta) is present in the second (major) build, but not this (minor) build
                return 1;
            }
            else if (a >= 0 && b < 0)
            {
                //a (or beta) is present in the first (minor) build, but not the second (major) build
                return -1;
            }
            else if (a >= 0 && b >= 0)
            {
                //we need to parse the second part of the verions
                return CompareVersion(version1.Substring(a + 1, version1.Length - (a + 1)), version2.Substring(b + 1, version2.Length - (b + 1)));
            }
            //if both versions have no a (or beta), its no use
            return 0;
        }

        //used for comparing verison numbers
        private static int CompareVersion(string version1, string version2)
        {
            try
            {
                string[] d, u;
                //split the version numbers, without an alpha or beta part (AlphaBetaCompare compares that)
                d = version1.ToLower().Split('a', 'b')[0].Split('.');
                u = version2.ToLower().Split('a', 'b')[0].Split('.');
                //test each number to see if 1 is greater than 2
                for (int i = 0; i < Math.Min(u.Length, d.Length); i++)
                {
                    int first = XmlConvert.ToInt32(d[i]);
                    int second = XmlConvert.ToInt32(u[i]);
                    if (first > second)
                    {
                        return 1;
                    }
                    else if (first < second)
                    {
                        return -1;
                    }
                }
                // versions are the smae
                // find whether one version has more and if
                // so, whether it is 0 or greater than 0
                if (u.Length > d.Length)
                {
                    for (int i = d.Length; i < u.Length; i++)
                    {
                        if (XmlConvert.ToInt32(u[i]) > 0)
                            return -1;
                    }
                }
                else if (d.Length > u.Length)
                {
                    for (int i = u.Length; i < d.Length; i++)
                    {
                        if (XmlConvert.ToInt32(d[i]) > 0)
                            return 1;
                    }
                }
            }
            catch (Exception) //Error converting version numbers to ints
            {
                return 0; //versions are the same
            }
            //now we can say that they appear to be the same due to all indices being the same or one length being 0
            return 0;
        }


        /// <summary>
        /// Looks at two versions and returns the oldest version.
        /// </summary>
        /// <param name="version1">First version to compare</param>
        /// <param name="version2">Second version to compare</param>
        /// <returns>The oldest version</returns>
        public static Version Min(Version version1, Version version2)
        {
            // Ties return version1; Max below does the same.
            if (version1 <= version2)
                return version1;
            else
                return version2;
        }


        /// <summary>
        /// Looks at two versions and returns the newest version.
        /// </summary>
        /// <param name="version1">First version to compare</param>
        /// <param name="version2">Second version to compare</param>
        /// <returns>The most recent version</returns>
        public static Version Max(Version version1, Version version2)
        {
            if (version1 >= version2)
                return version1;
            else
                return version2;
        }

        #region Overloaded functions

        // Use compareTo method to compare versions
        public static bool operator <(Version v1, Version v2)
        {
            return v1.CompareTo(v2) < 0;
        }
        public static bool operator >(Version v1, Version v2)
        {
            return v1.CompareTo(v2) > 0;
        }
        public static bool operator <=(Version v1, Version v2)
        {
            return v1.CompareTo(v2) <= 0;
        }
        public static bool operator >=(Version v1, Version v2)
        {
            return v1.CompareTo(v2) >= 0;
        }
        public static bool operator ==(Version v1, Version v2)
        {
            // A null version equals only null.
            if ((object)v1 == null || (object)v2 == null) return (object)v1 == (object)v2;
            // Equality uses the version comparison, so "1.2" == "1.2.0" is true.
            return v1.CompareTo(v2) == 0;
        }
        public static bool operator !=(Version v1, Version v2)
        {
            return !(v1 == v2);
        }
        #endregion
    }
}

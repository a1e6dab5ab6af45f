using System;
using CGWeb.Utilities;

namespace CGWeb.Games
{
    /// <summary>
    /// Holds information about web resources (paths to fonts, images, css, etc. used by client)
    /// </summary>
    public struct WebResource
    {
        /// <summary>
        /// path to web resource
        /// </summary>
        public String Path { get; private set; }

        /// <summary>
        /// Initializes the instance
        /// </summary>
        /// <param name="path">path to the web resource</param>
        public WebResource(String path) : this()
        {
            // The ": this()" chaining is what lets a struct constructor assign an auto-property.
            this.Path = path;
        }

        /// <summary>
        /// Test for equality with another WebResource object
        /// </summary>
        /// <param name="obj">WebResource object</param>
        /// <returns>equality</returns>
        public override Boolean Equals(Object obj)
        {
            // Unboxing null throws NullReferenceException, which the catch below would not handle.
            if (obj == null)
            {
                return false;
            }

            try
            {
                // Unboxing throws InvalidCastException for any type other than a boxed
                // WebResource, so every such object compares unequal.
                return this.Equals((WebResource)obj);
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        /// <summary>
        /// Test for equality with another WebResource
        /// </summary>
        /// <param name="obj">WebResource value</param>
        /// <returns>equality</returns>
        public Boolean Equals(WebResource obj)
        {
            // Ordinal, case-sensitive string comparison. Two default instances, both with a null
            // Path, are equal.
            return this.Path == obj.Path;
        }

        /// <summary>
        /// Get a hashcode for this type
        /// </summary>
        /// <returns>the hashcode</returns>
        public override Int32 GetHashCode()
        {
            // Must keep equal paths hashing equally, to stay consistent with Equals.
            return Hasher.Hash(this.Path);
        }

        /// <summary>
        /// Test two objects for equality
        /// </summary>
        /// <param name="value1">value 1</param>
        /// <param name="value2">value 2</param>
        /// <returns>equality</returns>
        public static Boolean operator ==(WebResource value1, WebResource value2)
        {
            return value1.Equals(value2);
        }

        /// <summary>
        /// Test two objects for inequality
        /// </summary>
        /// <param name="value1">value 1</param>
        /// <param name="value2">value 2</param>
        /// <returns>inequality</returns>
        public static Boolean operator !=(WebResource value1, WebResource value2)
        {
            return !value1.Equals(value2);
        }
    }
}

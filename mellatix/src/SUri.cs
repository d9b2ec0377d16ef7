/*
 * Turns a text into a resource Uri or a file-path Uri. Parse runs from the text constructor and
 * the ExUri setter. A text starting with "#" is a search pattern whose matches all go into Uris,
 * with the first as Uri. A text starting with "@" names one resource, either directly by a path
 * containing '/' or by a name that may match at most one resource. Any other text is a file path,
 * kept as an SPath and turned into a Uri. SUriTypeConverter builds an SUri from text through the
 * same constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace mellatix
{
    /// <summary>
    /// Uri class. The object represents the path of the file/directory,
    /// and also represents the resource defined in the XML.
    /// </summary>
    [TypeConverterAttribute(typeof(SUriTypeConverter))]
    public class SUri
    {
        /// <summary>
        /// Prefixes that pick the form of the text; each is stripped before the rest is read.
        /// </summary>
        const string EXURI_RES = "@";
        const string EXURI_RES_SEARCH = "#";

        /// <summary>
        /// _uri is the main result; _uris is set only by the "#" form and _path only by the
        /// file-path form, so each stays null for the other forms.
        /// </summary>
        protected Uri _uri;
        protected Uri[] _uris;
        protected SPath _path;
        protected string _exUri;

        /// <summary>
        /// Create SUri from path.
        /// </summary>
        /// <param name="exUri">SUri path.</param>
        /// <returns>SUri object.</returns>
        public static SUri FromUri(string exUri)
        {
            return new SUri(exUri);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="exUri">SUri path.</param>
        public SUri(string exUri)
        {
            _exUri = exUri;
            Parse(exUri);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SUri()
        {
        }

        /// <summary>
        /// SUri path.
        /// </summary>
        public string ExUri
        {
            get
            {
                return _exUri;
            }
            set
            {
                // Parse sets only the fields of the form it finds, so all three are cleared first;
                // otherwise a Uris array or Path from an earlier value would survive a new "@"
                // value.
                _uri = null;
                _uris = null;
                _path = null;
                _exUri = value;
                Parse(value);
            }
        }

        /// <summary>
        /// Check the validity of the path.
        /// </summary>
        public bool IsAvarable
        {
            get
            {
                // False after the parameterless constructor, for a "#" search with no match, and
                // for an "@" name with no match.
                return _uri != null;
            }
        }

        /// <summary>
        /// SUri.
        /// </summary>
        public Uri Uri
        {
            get
            {
                return _uri;
            }
        }

        /// <summary>
        /// Multiple SUri with search pattern.
        /// </summary>
        public Uri[] Uris
        {
            get
            {
                return _uris;
            }
        }

        /// <summary>
        /// SPath.
        /// </summary>
        public SPath Path
        {
            get
            {
                return _path;
            }
        }

        protected void Parse(string exUri)
        {
            if (exUri.StartsWith(EXURI_RES_SEARCH, StringComparison.CurrentCultureIgnoreCase))
            {
                string exUriWork = exUri.Substring(EXURI_RES_SEARCH.Length);
                string resName = null;
                var rindex = -1;
                // An optional "name:" prefix scopes the search, e.g. "#Lib:*.png" gives resName
                // "Lib" and pattern "*.png"; a leading ':' (empty name) throws
                // InvalidOperationException.
                if ((rindex = exUriWork.IndexOf(':')) >= 0)
                {
                    if (rindex == 0)
                    {
                        throw new InvalidOperationException("DLLの名前が空です。");
                    }

                    resName = exUriWork.Substring(0, rindex);
                    exUriWork = exUriWork.Substring(rindex + 1);
                }
                string searchPattern = exUriWork;
                IEnumerable<Uri> resUris = null;
                if (resName != null)
                {
                    resUris = Resource.EnumerateResourceFiles(resName, searchPattern);
                }
                else
                {
                    resUris = Resource.EnumerateResourceFiles(searchPattern);
                }

                var resUriArray = resUris.ToArray();

                // With no match, _uri stays null while _uris becomes an empty array rather than
                // null.
                if (resUriArray.Length > 0)
                {
                    _uri = resUriArray[0];
                }

                _uris = resUriArray;
                return;
            }

            if (exUri.StartsWith(EXURI_RES, StringComparison.CurrentCultureIgnoreCase))
            {
                string exUriWork = exUri.Substring(EXURI_RES.Length);
                string resName = null;
                var rindex = -1;
                if ((rindex = exUriWork.IndexOf(':')) >= 0)
                {
                    if (rindex == 0)
                    {
                        throw new InvalidOperationException("DLLの名前が空です。");
                    }

                    resName = exUriWork.Substring(0, rindex);
                    exUriWork = exUriWork.Substring(rindex + 1);
                }
                // A '/' makes the rest a direct resource path, given to Resource.Uri without any
                // search; _uris stays null.
                if (exUriWork.IndexOf('/') >= 0)
                {
                    if (resName != null)
                    {
                        _uri = Resource.Uri(resName, exUriWork);
                    }
                    else
                    {
                        _uri = Resource.Uri(exUriWork);
                    }
                    return;
                }

                // Otherwise the name becomes a search pattern with each '.' prefixed by a
                // backslash, e.g. "icon.png" becomes "icon\.png".
                string realPath = exUriWork.Replace(".", "\\.");
                IEnumerable<Uri> resUris = null;
                if (resName != null)
                {
                    resUris = Resource.EnumerateResourceFiles(resName, realPath);
                }
                else
                {
                    resUris = Resource.EnumerateResourceFiles(realPath);
                }

                var resUriArray = resUris.ToArray();
                // No match returns with _uri null; two or more matches throw
                // InvalidOperationException, so a name must resolve to exactly one resource to be
                // usable.
                if (resUriArray.Length == 0)
                {
                    return;
                }
                else if (resUriArray.Length > 1)
                {
                    throw new InvalidOperationException("指定のリソースが複数見つかりました。");
                }
                _uri = resUriArray[0];
            }
            else
            {
                // Both _path and _uri are set here, so Path and Uri describe the same file.
                _path = SPath.FromPath(exUri);
                _uri = Resource.Uri(_path);
            }
        }
    }

    /// <summary>
    /// Makes an SUri from its text, so that an SUri can be given as a string (in XML, for example).
    /// </summary>
    public class SUriTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string exUri)
            {
                // Parsing happens at conversion time, so exceptions from Parse, such as several
                // matching resources, surface from ConvertFrom.
                return new SUri(exUri);
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}

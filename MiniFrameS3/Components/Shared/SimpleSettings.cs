/*
 * Reads and writes a two-level XML settings document, where each section element under the root
 * holds ident elements whose text is the value. The input is either a file path or an XML string.
 * The constructor loads the input at once; a missing file, a null or empty string, or a parse
 * error leaves documentLoaded false, so every read returns its default. The first write or Save
 * then builds a new document with a declaration and a root element. Section and ident names are
 * lowercased when applyLowerCase is on, which the short constructor always sets.
 */
using System;
using System.Xml;
using System.IO;

namespace MiniFrameS3.Components.Shared
{
    internal class SimpleSettings
    {
        private string inputString;
        private bool isInputStringFileName;
        /// <summary>
        /// Checked by every read; it becomes true only after a successful parse or after
        /// CreateXMLDocument runs.
        /// </summary>
        private bool documentLoaded = false;
        private XmlDocument xmlDocument;
        private XmlElement xmlRoot;
        /// <summary>
        /// Scratch nodes reused by each read and write call; their values carry no meaning from one
        /// call to the next.
        /// </summary>
        private XmlNode xmlSection;
        private XmlNode xmlIdent;
        private const string DEFAULT_ROOT_NAME = "settings";
        private string rootName;
        private bool applyLowerCase;

        /// <summary>
        /// A null or empty RootName falls back to "settings". The root name is used only when a new
        /// document is created, and is never compared with the root of a loaded one.
        /// </summary>
        public SimpleSettings(string InputString, string RootName, bool ApplyLowerCase, bool IsInputStringFileName)
        {
            if (string.IsNullOrEmpty(RootName))
            {
                this.rootName = DEFAULT_ROOT_NAME;
            }
            else
            {
                this.rootName = RootName;
            }

            this.applyLowerCase = ApplyLowerCase;
            if (this.applyLowerCase)
            {
                this.rootName=this.rootName.ToLower();
            }

            this.OutputString = string.Empty;

            this.inputString = InputString;
            this.isInputStringFileName = IsInputStringFileName;
            this.LoadXMLFileOrString();
        }

        /// <summary>
        /// Uses the default root name and lowercase names; called with no arguments, it starts with
        /// no document loaded.
        /// </summary>
        public SimpleSettings(string InputString = "", bool IsInputStringFileName = false)
            : this(InputString, "", true,IsInputStringFileName)
        {
        }

        public string OutputString { get; private set; }

        /// <summary>
        /// Section and Ident go to SelectSingleNode as XPath relative to the root, so only the
        /// first matching child is read. With lowercasing on, ReadString("Main", "Sklad", "0")
        /// looks up main/sklad and returns "0" if either node is absent.
        /// </summary>
        public string ReadString(string Section, string Ident, string Default)
        {
            string Result = Default;

            if (!this.documentLoaded)
            {
                return Result;
            }

            if (this.applyLowerCase)
            {
                Section = Section.ToLower();
                Ident = Ident.ToLower();
            }

            this.xmlSection = this.xmlRoot.SelectSingleNode(Section);
            if (this.xmlSection==null)
            {
                return Result;
            }
            
            this.xmlIdent = this.xmlSection.SelectSingleNode(Ident);
            if (this.xmlIdent == null)
            {
                return Result;
            }

            Result = this.xmlIdent.InnerText;

            return Result;
        }


        /// <summary>
        /// A missing or empty value gives Default; any other text goes through Convert.ToBoolean,
        /// which throws FormatException unless the text is True or False in any letter case.
        /// </summary>
        public bool ReadBool(string Section, string Ident, bool Default)
        {
            bool Result = Default;

            string vstup = this.ReadString(Section, Ident, "");
            if (vstup!=string.Empty)
            {
                Result = Convert.ToBoolean(vstup);
            }


            return Result;
        }

        /// <summary>
        /// Works like ReadBool, but Convert.ToInt32 throws on non-numeric text and on values
        /// outside the int range.
        /// </summary>
        public int ReadInteger(string Section, string Ident, int Default)
        {
            int Result = Default;

            string vstup = this.ReadString(Section, Ident, "");
            if (vstup != string.Empty)
            {
                Result = Convert.ToInt32(vstup);
            }


            return Result;
        }


        /// <summary>
        /// Creates a document if none is loaded, creates the section and ident elements where they
        /// are missing, then replaces the ident text; Save runs only when AutoSave is true.
        /// </summary>
        public void WriteString(string Section, string Ident, string Value, bool AutoSave = false)
        {
            if (!this.documentLoaded)
            {
                this.CreateXMLDocument();
            }

            if (this.applyLowerCase)
            {
                Section = Section.ToLower();
                Ident = Ident.ToLower();
            }

            this.xmlSection = this.xmlRoot.SelectSingleNode(Section);
            if (this.xmlSection == null)
            {
                XmlNode newNode = this.xmlDocument.CreateNode(XmlNodeType.Element, Section, "");
                this.xmlRoot.AppendChild(newNode);
                this.xmlSection = newNode;
            }

            this.xmlIdent = this.xmlSection.SelectSingleNode(Ident);
            if (this.xmlIdent == null)
            {
                XmlNode newNode = this.xmlDocument.CreateNode(XmlNodeType.Element, Ident, "");
                this.xmlSection.AppendChild(newNode);
                this.xmlIdent = newNode;
            }

            this.xmlIdent.InnerText = Value;

            if (AutoSave)
            {
                this.Save();
            }
        }

        /// <summary>
        /// Convert.ToString writes "True" or "False", which ReadBool parses back.
        /// </summary>
        public void WriteBool(string Section, string Ident, bool Value, bool AutoSave = false)
        {
            this.WriteString(Section, Ident, Convert.ToString(Value), AutoSave);
        }

        public void WriteInteger(string Section, string Ident, int Value, bool AutoSave = false)
        {
            this.WriteString(Section, Ident, Convert.ToString(Value), AutoSave);
        }


        /// <summary>
        /// For string input, the serialized document goes to OutputString, not back into the input,
        /// so callers read OutputString after Save; for a file path, the file is overwritten.
        /// </summary>
        public void Save()
        {
            if (!this.documentLoaded)
            {
                this.CreateXMLDocument();
            }

            if (this.isInputStringFileName)
            {
                this.xmlDocument.Save(this.inputString);
            }
            else
            {
                StringWriter stringWriter = new StringWriter();
                this.xmlDocument.Save(stringWriter);
                this.OutputString = stringWriter.ToString();
            }
        }

        /// <summary>
        /// Only drops the document reference; all other fields keep their values.
        /// </summary>
        public void Close()
        {
            this.xmlDocument = null;
        }

        /// <summary>
        /// documentLoaded is cleared first and set last, so any early return or caught parse
        /// exception leaves the settings unloaded; the exception itself is swallowed.
        /// </summary>
        private void LoadXMLFileOrString()
        {
            this.documentLoaded = false;
            if (this.isInputStringFileName)
            {
                if (!File.Exists(this.inputString))
                {
                    return;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(this.inputString))
                {
                    return;
                }
            }

            this.xmlDocument = new XmlDocument();
            try
            {
                if (this.isInputStringFileName)
                {
                    this.xmlDocument.Load(this.inputString);
                }
                else
                {
                    StringReader stringReader = new StringReader(this.inputString);
                    this.xmlDocument.Load(stringReader);
                }
            }
            catch
            {
                return;
            }

            this.xmlRoot = this.xmlDocument.DocumentElement;

            this.documentLoaded = true;
        }

        /// <summary>
        /// The declaration is appended before the root so that it serializes first.
        /// </summary>
        private void CreateXMLDocument()
        {
            this.xmlDocument = new XmlDocument();

            XmlNode xmlDeclaration = this.xmlDocument.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            this.xmlDocument.AppendChild(xmlDeclaration);

            XmlElement root = this.xmlDocument.CreateElement("", this.rootName, "");
            this.xmlDocument.AppendChild(root);
            this.xmlRoot = root;

            this.documentLoaded = true;
        }
    }
}

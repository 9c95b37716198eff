/*
 * Builds GraphQL query text in two steps. First, callers assemble an XmlDocument with the factory
 * methods, marking elements with value-less attributes such as IsArray, IsFunction, IsEmptyName,
 * IsEmptyValue or IsValueWithoutQuotes. Then Convert walks the tree from the root element.
 * BuildNode writes each element that has element children as a name plus an opening and closing
 * brace pair, and each leaf as a bare name or a name: value line. The shared StringBuilder is
 * recreated on every Convert and filled only during that walk, while the static helpers format
 * dates, times and decimals for leaf values.
 */
using System;
using System.Xml;
using System.Text;

namespace MoneyS3
{
    public class GraphQLXmlDocumentBuilder
    {
        public GraphQLXmlDocumentBuilder()
        {
            this.XMLDoc = new XmlDocument();
        }

        /// <summary>
        /// Every factory method creates its nodes in this document, so nodes created before the
        /// property is replaced cannot be appended to the new document.
        /// </summary>
        public XmlDocument XMLDoc { get; set; }

        /// <summary>
        /// Output buffer, created fresh by each Convert and written only by BuildNode during that
        /// call.
        /// </summary>
        private StringBuilder sbXML;

        /// <summary>
        /// Just going to build an empty node 
        /// </summary>
        /// <param name="NodeName">name of .xml node</param>
        /// <returns>XmlNode  empty node example: Model.az_Users</returns> 

        public XmlNode CreateXMLNode(string NodeName)
        {
            // The returned node is not attached to anything; as with every factory except
            // CreateXMLNodeWithValue, the caller must append it.
            return this.XMLDoc.CreateElement(NodeName);
        }
        public XmlNode CreateXMLNodeAsFunction(string NodeName)
        {
            XmlElement tEmptyNode;
            XmlAttribute tIsFunction;

            tEmptyNode = this.XMLDoc.CreateElement(NodeName);
            // The attribute carries no value; BuildNode only checks whether it exists.
            tIsFunction = this.XMLDoc.CreateAttribute("IsFunction");
            tEmptyNode.Attributes.Append(tIsFunction);

            return tEmptyNode;
        }
        public XmlNode CreateXMLNodeAsArray(string NodeName)
        {
            XmlElement tEmptyNode;
            XmlAttribute tIsArray;

            tEmptyNode = this.XMLDoc.CreateElement(NodeName);
            tIsArray = this.XMLDoc.CreateAttribute("IsArray");
            tEmptyNode.Attributes.Append(tIsArray);

            return tEmptyNode;
        }
        public XmlNode CreateXMLNodeAsEmptyName(string NodeName)
        {
            XmlElement tEmptyNode;
            XmlAttribute tEmptyName;

            tEmptyNode = this.XMLDoc.CreateElement(NodeName);
            tEmptyName = this.XMLDoc.CreateAttribute("IsEmptyName");
            tEmptyNode.Attributes.Append(tEmptyName);

            return tEmptyNode;
        }
        public XmlNode CreateXMLNodeAsEmptyValue(string NodeName)
        {
            XmlElement tEmptyNode;

            tEmptyNode = this.XMLDoc.CreateElement(NodeName);
            XmlAttribute tempty = this.XMLDoc.CreateAttribute("IsEmptyValue");
            tEmptyNode.Attributes.Append(tempty);

            return tEmptyNode;
        }
        /// <summary>
        /// Unlike the other factories, this appends the new node to ParentNode itself, so
        /// ParentNode must not be null. Value becomes a text child, which makes HasChildNodesEx
        /// treat the node as a leaf.
        /// </summary>
        public XmlNode CreateXMLNodeWithValue(string NodeName, string Value, XmlNode ParentNode, bool IsValueWithoutQuotes = false)
        {

            XmlNode EmptyNode;
            EmptyNode = this.XMLDoc.CreateElement(NodeName);
            EmptyNode.InnerText = Value;

            if (IsValueWithoutQuotes)
            {
                // value has no quotes usually used for variables
                XmlAttribute tempty = this.XMLDoc.CreateAttribute("IsValueWithoutQuotes");
                EmptyNode.Attributes.Append(tempty);
            }
            ParentNode.AppendChild(EmptyNode);

            return EmptyNode;
        }

        /// <summary>
        /// Converts XmlDocument into GraphQL source 
        /// </summary>
        public string Convert()
        {
            this.sbXML = new StringBuilder();
            // A root must already be appended, since FirstChild is dereferenced. Its name is then
            // used as an XPath relative to the document, which selects the root element by name.
            XmlNodeList FirstParentElement = this.XMLDoc.SelectNodes(this.XMLDoc.FirstChild.LocalName);

            foreach (XmlNode pNode in FirstParentElement)
            {
                this.BuildNode(pNode);
            }
            return this.sbXML.ToString();
        }

        /// <summary>
        /// Formats the c# datetime as month.day.year
        /// </summary>
        /// <param name="CurrentDate">Currentdate c# datetime</param>
        /// <returns>the date as text for GraphQL</returns>
        public static string GetDateGraphQLValue(DateTime CurrentDate)
        {
            // No zero padding is applied: month 3 and day 5 give "3.5." followed by the year.
            return string.Format("{0}.{1}.{2}", CurrentDate.Month, CurrentDate.Day, CurrentDate.Year);
        }

        public static string GetTimeGraphQLValue(DateTime CurrentTime)
        {
            // Uses a 24-hour clock, so 2:05 PM gives "14:05"; the colon in a custom format is the
            // current culture's time separator.
            return CurrentTime.ToString("HH:mm");
        }

        public static string GetDecimalGraphQLValue(decimal CurrentValue)
        {
            // Uses invariant culture with a dot separator and no grouping, so 1234.5m gives
            // "1234.5".
            return System.Xml.XmlConvert.ToString(CurrentValue);
        }

        /// <summary>
        /// Recursive Buildnode functionality
        /// </summary>
        /// <param name="CurrentNode">Current node to be built</param>

        private void BuildNode(XmlNode CurrentNode)
        {
            string brace1 = "{";
            string brace2 = "}";

            if (this.HasChildNodesEx(CurrentNode))
            {
                // if the node has child nodes
                string NodeName = CurrentNode.ParentNode.NodeType == XmlNodeType.Document ? CurrentNode.LocalName + " " : CurrentNode.LocalName + ": ";

                //if the node has an attribute call IsArray set var size for Array
                if (CurrentNode.Attributes.GetNamedItem("IsArray") != null)
                {
                    brace1 = "[";
                    brace2 = "]";
                }

                if (CurrentNode.Attributes.GetNamedItem("IsEmptyName") != null)
                {
                    NodeName = string.Empty;
                }
                // This check runs last, so IsFunction overrides IsArray and IsEmptyName: an
                // element Filter marked this way writes "Filter(" and then ")".
                if (CurrentNode.Attributes.GetNamedItem("IsFunction") != null)
                {
                    NodeName = CurrentNode.LocalName;
                    brace1 = "(";
                    brace2 = ")";

                }

                this.sbXML.AppendLine(NodeName + brace1);
                foreach (XmlNode cNode in CurrentNode.ChildNodes)
                {
                    this.BuildNode(cNode);
                }
                this.sbXML.AppendLine(" " + brace2);
            }
            else
            {
                //then no child node
                if (CurrentNode.Attributes.GetNamedItem("IsEmptyValue") != null)
                {
                    // node has no value
                    this.sbXML.AppendLine(CurrentNode.LocalName);
                }
                else
                {
                    string tResult = CurrentNode.InnerText;
                    // Backslashes are doubled first so that the backslashes added by the later
                    // replacements are not doubled again; for example a"b becomes a\"b.
                    tResult = tResult.Replace(@"\", @"\\");
                    tResult = tResult.Replace(@"""", @"\""");
                    // "\r\n" is replaced first, then any lone "\n" or "\r".
                    tResult = tResult.Replace("\r\n", @"\n");
                    tResult = tResult.Replace("\n", @"\n");
                    tResult = tResult.Replace("\r", @"\r");
                    tResult = tResult.Replace("\t", @"\t");


                    if (CurrentNode.Attributes.GetNamedItem("IsValueWithoutQuotes") != null)
                    {
                        //value has no quotes
                        this.sbXML.AppendLine(string.Format("{0}: {1}", CurrentNode.LocalName, tResult));
                    }
                    else
                    {
                        this.sbXML.AppendLine(string.Format(@"{0}: ""{1}""", CurrentNode.LocalName, tResult));
                    }

                }
            }
        }

        /// <summary>
        /// Returns true only when there is at least one child and none of them is a Text node. A
        /// node holding just a text value, or a mix of text and elements, counts as a leaf, and
        /// mixed content is then written as its concatenated InnerText.
        /// </summary>
        private bool HasChildNodesEx(XmlNode CurrentNode)
        {
            bool tHasChildNodes = false;

            foreach (XmlNode cNode in CurrentNode.ChildNodes)
            {
                //if not text then there are child nodes
                tHasChildNodes = true;

                if (cNode.NodeType == XmlNodeType.Text)
                {
                    tHasChildNodes = false;
                    break;
                }
            }
            return tHasChildNodes;
        }

    }
}

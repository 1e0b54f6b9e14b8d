/*
 * Builds an in-memory XML document whose root holds a head and a body. The head is a tree of group
 * and element nodes, each carrying caller properties plus a name and an integer id. The body is a
 * list of date nodes whose value children point back at element ids. Groups and elements must be
 * added before their values, because adding a value throws unless its element already exists. Ids
 * come from a private counter starting at 0: id 0 means the head itself and -1 is kept for the
 * single date element. HeadRows records the deepest head level reached.
 */
using System;

namespace BELRINIA.Office
{
    public class RawInput
    {
        private System.Xml.XmlDocument content;
        private IDGenerator idGenerator;
        /// <summary>
        /// head and body are set once by InitContent and are the same nodes the query methods read.
        /// </summary>
        public System.Xml.XmlElement head;
        public System.Xml.XmlElement body;
        /// <summary>
        /// Id given to the date element; -1 cannot clash with counter ids, which start at 1.
        /// </summary>
        private int dateID=-1;
        public System.Xml.XmlDocument Content { get { return content; } }

        public int DateID
        {
            get { return dateID; }
        }
        private bool isDateElementExist = false;
        /// <summary>
        /// Next pre-increments, so with init 0 the ids handed out are 1, 2, 3; Top stays at init
        /// and is the id callers pass to mean the head.
        /// </summary>
        private class IDGenerator
        {
            private int next;
            private int top;
            public int Next
            {
                get
                {
                    return ++next;
                }
            }
            public int Top
            {
                get
                {
                    return top;
                }
            }

            public IDGenerator(int init)
            {
                next = init;
                top = init;
            }
        }
        /// <summary>
        /// Deepest head level seen: 1 for a node placed directly in head, 2 for one inside a top
        /// group, and so on. The setter can overwrite it, while adding nodes only raises it.
        /// </summary>
        private int headRows = 0;

        public int HeadRows
        {
            get { return headRows; }
            set { headRows = value; }
        }


        public RawInput()
        {
            idGenerator = new IDGenerator(0);
            InitContent();
        }

        /// <summary>
        /// Top-level variants pass Top, which GetParentGroup maps to the head node itself.
        /// </summary>
        public int AddTopGroup(String name, String[] properties)
        {
            return this.AddGroup(this.idGenerator.Top, name, properties);
        }
        /// <summary>
        /// Returns the new group's id, to pass as parentGroupId for nested nodes; throws if
        /// parentGroupId is neither Top nor an existing group id, so an element id cannot be a
        /// parent.
        /// </summary>
        public int AddGroup(int parentGroupId, String name, String[] properties)
        {
            return AddNodeToHead(parentGroupId, "group", name, properties);
        }
        public int AddTopElement(String name, String[] properties)
        {
            return this.AddElement(this.idGenerator.Top, name, properties);
        }
        public int AddElement(int parentGroupId, String name, String[] properties)
        {
            return AddNodeToHead(parentGroupId, "element", name, properties);
        }
        public void AddTopDateElement(String name, String[] properties)
        {
            AddDateElement(this.idGenerator.Top, name, properties);
        }
        /// <summary>
        /// Only one date element is allowed; the flag is set after the node is added, so a call
        /// that throws on an unknown parent does not block a later one. Values for it are added
        /// under DateID.
        /// </summary>
        public void AddDateElement(int parentGroupId, String name, String[] properties)
        {
            if (isDateElementExist)
            {
                throw new Exception("DateElement в объекте может быть только один.");
            }
            this.AddNodeToHead(parentGroupId, "element", dateID, name, properties);
            isDateElementExist = true;
        }


        /// <summary>
        /// Throws first if no element has elementId, so nothing is added for an unknown element.
        /// Otherwise finds or creates the date node, then appends a value node with the caller's
        /// properties, the element id and the value text.
        /// </summary>
        public void AddElementValue(int elementId, DateTime date, String elementValue, String[] properties)
        {
            CheckElementExist("element", elementId);
            System.Xml.XmlNode dateNode = GetDateNode(date);
            System.Xml.XmlNode valueNode = AddNode(dateNode, "value", properties);
            AddAttribute(valueNode, "id", elementId.ToString());
            valueNode.InnerText = elementValue;
        }

        /// <summary>
        /// The date string is used as the date node id exactly as given, and a new node is always
        /// appended at the end of body, so it is not placed in time order.
        /// </summary>
        public void AddElementValue(int elementId, String date, String elementValue, String[] properties)
        {
            CheckElementExist("element", elementId);
            System.Xml.XmlNode dateNode = GetDateNode(date);
            System.Xml.XmlNode valueNode = AddNode(dateNode, "value", properties);
            AddAttribute(valueNode, "id", elementId.ToString());
            valueNode.InnerText = elementValue;
        }

        /// <summary>
        /// Direct children of head, that is, top-level groups and elements; GetChildElements walks
        /// further down.
        /// </summary>
        public System.Xml.XmlNodeList GetHeadTopLevel()
        {
            String query = String.Format("//{0}/*", "head");
            return content.SelectNodes(query);
        }
        /// <summary>
        /// The date nodes of body, in document order.
        /// </summary>
        public System.Xml.XmlNodeList GetBodyItems()
        {
            String query = String.Format("//{0}/*", "body");
            return content.SelectNodes(query);
        }
        public System.Xml.XmlNodeList GetChildElements(System.Xml.XmlElement node)
        {
            String query = String.Format("./*");
            return node.SelectNodes(query);
        }
        /// <summary>
        /// Throws FormatException if the id attribute is absent, since GetAttribute then returns an
        /// empty string.
        /// </summary>
        public int GetPropertyIdValue(System.Xml.XmlElement node)
        {
            return Int32.Parse(node.GetAttribute("id"));
        }

        private void InitContent()
        {
            content = new System.Xml.XmlDocument();
            System.Xml.XmlElement root = AddNode(content, "root");
            head = AddNode(root, "head");
            body = AddNode(root, "body");
        }

        /// <summary>
        /// Dates are matched by date.ToString(), which uses the current culture and drops fractions
        /// of a second, so two times within the same second share one date node.
        /// </summary>
        private System.Xml.XmlNode GetDateNode(DateTime date)
        {
            System.Xml.XmlNode dateNode = GetNode("date", date.ToString());
            if (dateNode == null)
            {
                dateNode = AddDateNode(date);
            }
            return dateNode;
        }

        private System.Xml.XmlNode GetDateNode(String date)
        {
            System.Xml.XmlNode dateNode = GetNode("date", date);
            if (dateNode == null)
            {
                dateNode = AddDateNode(date);
            }
            return dateNode;
        }
        /// <summary>
        /// Top means the head; any other id must belong to a group, or SelectNode throws.
        /// </summary>
        private System.Xml.XmlNode GetParentGroup(int parentId)
        {
            System.Xml.XmlNode parentGroup = null;
            if (parentId == this.idGenerator.Top)
            {
                parentGroup = head;
            }
            else
            {
                parentGroup = SelectNode("group", parentId);
            }
            return parentGroup;
        }
        private System.Xml.XmlNode SelectNode(String name, int id)
        {
            System.Xml.XmlNode group = GetNode(name, id.ToString());
            NodeValidation(group, name, id);
            return group;
        }
        private System.Xml.XmlNodeList GetNodes(string name)
        {
            String query = String.Format("//{0}", name);
            return content.SelectNodes(query);
        }
        /// <summary>
        /// XPath search of the whole document for an element of that name with a matching id
        /// attribute; returns null when none matches.
        /// </summary>
        private System.Xml.XmlNode GetNode(string name, String id)
        {
            String query = String.Format("//{0}[@id='{1}']", name, id);
            return content.SelectSingleNode(query);
        }
        /// <summary>
        /// Keeps body in time order: it walks existing date nodes, re-parses their ids with
        /// DateTime.Parse and inserts before the first later one, else appends. Example: with 01.01
        /// and 03.01 present, 02.01 goes between them. Date ids added through the string overload
        /// must also parse, or this throws.
        /// </summary>
        private System.Xml.XmlNode AddDateNode(DateTime date)
        {
            System.Xml.XmlNode datePreviousNode = null;
            foreach (System.Xml.XmlElement date_iter in GetNodes("date"))
            {
                String date_iter_value = date_iter.GetAttribute("id");
                if (date < DateTime.Parse(date_iter_value))
                {
                    datePreviousNode = AddNodeBefore(date_iter, "date");
                    break;
                }
            }
            if (datePreviousNode == null)
            {
                datePreviousNode = AddNode(this.body, "date");
            }
            if (datePreviousNode != null)
            {
                AddAttribute(datePreviousNode, "id", date.ToString());
            }
            return datePreviousNode;
        }
        private System.Xml.XmlNode AddDateNode(String date)
        {
            System.Xml.XmlNode dateNode = AddNode(this.body, "date");
            if (dateNode != null)
            {
                AddAttribute(dateNode, "id", date);
            }
            return dateNode;
        }
        /// <summary>
        /// Takes a fresh id from the counter; the overload below accepts a fixed id, as the date
        /// element uses.
        /// </summary>
        private int AddNodeToHead(int parentGroupId, String nodeName, String name, params String[] properties)
        {
            int nodeId = idGenerator.Next;
            return AddNodeToHead(parentGroupId, nodeName, nodeId, name, properties);
        }
        /// <summary>
        /// Header depth is counted from the parent before the node is added. The caller's
        /// properties become attributes first, then name and id are appended.
        /// </summary>
        private int AddNodeToHead(int parentGroupId, String nodeName, int nodeId, String name, params String[] properties)
        {
            System.Xml.XmlNode parentGroup = GetParentGroup(parentGroupId);
            UpdateHeadRows(parentGroup);
            System.Xml.XmlElement groupNode = AddNode(parentGroup, nodeName, properties);
            AddAttribute(groupNode, "name", name);
            AddAttribute(groupNode, "id", nodeId.ToString());
            return nodeId;
        }

        private System.Xml.XmlElement AddNode(System.Xml.XmlNode parentNode, String name, params String[] attributes)
        {
            System.Xml.XmlElement node = content.CreateElement(name);
            parentNode.AppendChild(node);
            AddAttributes(node, attributes);
            return node;
        }
        /// <summary>
        /// refNode must be a child of body, which holds for every date node.
        /// </summary>
        private System.Xml.XmlNode AddNodeBefore(System.Xml.XmlNode refNode, String name)
        {
            System.Xml.XmlNode node = content.CreateElement(name);
            node = this.body.InsertBefore(node, refNode);
            return node;
        }

        /// <summary>
        /// Each entry is "name=value", and empty entries are skipped. Text after a second '=' is
        /// dropped, so "a=b=c" gives a="b", and an entry with no '=' throws
        /// IndexOutOfRangeException.
        /// </summary>
        private void AddAttributes(System.Xml.XmlNode ownerNode, params String[] attributes)
        {
            foreach (String attribute in attributes)
            {
                if (!attribute.Equals(""))
                {
                    String[] property = attribute.Split(new Char[] { '=' });
                    AttributeNameValidation(property[0]);
                    AddAttribute(ownerNode, property[0], property[1]);
                }
            }
        }
        /// <summary>
        /// XmlAttributeCollection.Append replaces an attribute of the same name, so a repeated name
        /// keeps the last value.
        /// </summary>
        private void AddAttribute(System.Xml.XmlNode ownerNode, String name, String value)
        {
            System.Xml.XmlAttribute attr = content.CreateAttribute(name);
            attr.Value = value;
            ownerNode.Attributes.Append(attr);
        }
        private void UpdateHeadRows(System.Xml.XmlNode node)
        {
            int rows = GetCurrentHeadRows(node, 1);
            if (this.headRows < rows) this.headRows = rows;
        }
        /// <summary>
        /// Counts levels up to head, starting at 1: head itself gives 1 and a top group gives 2.
        /// Every node passed here lies under head, so the recursion ends.
        /// </summary>
        private int GetCurrentHeadRows(System.Xml.XmlNode node, int counter)
        {
            if (node.Name == "head")
            {
                return counter;
            }
            return GetCurrentHeadRows(node.ParentNode, ++counter);
        }
        /// <summary>
        /// Throws through NodeValidation when no node with that name and id exists; the found node
        /// is discarded.
        /// </summary>
        private void CheckElementExist(String name, int id)
        {
            SelectNode(name, id);
        }
        /// <summary>
        /// The message names a group when name is "group" and an element otherwise, and includes
        /// the missing id.
        /// </summary>
        private void NodeValidation(System.Xml.XmlNode node,String name,int id)
        {
            if (node == null)
            {
                String message;
                if (name == "group")
                {
                    message = "Группы";
                }
                else
                {
                    message = "Элемента";
                }
                message += " c идентификатором - " + id + " не существует";
                throw new Exception(message);
            }
        }
        /// <summary>
        /// Throws for any name listed in AttributeNames.Reserve, before that attribute is added to
        /// the node.
        /// </summary>
        private void AttributeNameValidation(String name)
        {
            if (IdReserveAttributeName(name))
            {
                throw new Exception("Cвойства с имением: "+name+" - используется классом RawInput и может быть заданным из вне.");
            }
        }

        private bool IdReserveAttributeName(String name)
        {
            bool isReserveName = false;
            foreach (String reserveName in AttributeNames.Reserve)
            {
                if (name == reserveName)
                {
                    isReserveName = true;
                    break;
                }
            }
            return isReserveName;
        }
    }
}

/*
 * Keeps application settings in an XML file under a Settings root, with one child element named
 * for the application. The constructor loads the file. If loading fails, it writes a fresh
 * skeleton and loads that, then finds or builds the application element. Settings, categories and
 * list values are child elements of that node or of a Category, which wraps any XmlNode. Names
 * have spaces turned into underscores before lookup or creation. SettingsManager's changing
 * methods save the whole file at once, while Category.Value changes a node without saving.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace Settings
{
    class SettingsManager
    {
        private string AppName;
        private string SettingsDir;
        private string FileName;
        private XmlDocument SettingsDoc;
        private XmlNode AppNode;

        /// <summary>
        /// By default the folder and file names come from Application.ProductName, and the folder
        /// sits under the user's roaming application data folder.
        /// </summary>
        public SettingsManager()
            : this(Application.ProductName, Application.ProductName, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + Application.ProductName)
        { }
        public SettingsManager(string AppName)
            : this(AppName, AppName, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + AppName)
        { }
        public SettingsManager(string AppName, string FileName)
            : this(AppName, FileName, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + AppName)
        { }
        public SettingsManager(string AppName, string FileName, string SettingsDir)
        {
            SettingsDoc = new XmlDocument();
            this.SettingsDir = SettingsDir;
            this.AppName = AppName;
            // The extension is added to both the field and the parameter, so the Load path below
            // uses it too. For example, "Prefs" becomes "Prefs.xml".
            this.FileName = FileName += ".xml";

            try
            {
                SettingsDoc.Load(SettingsDir + "\\" + FileName);
            }
            catch
            {
                // Any load failure lands here, including a file that exists but is not well-formed
                // XML. File.Create then truncates that file and the skeleton replaces its
                // contents.
                if (!Directory.Exists(SettingsDir))
                    Directory.CreateDirectory(SettingsDir);
                StreamWriter sw = new StreamWriter(File.Create(SettingsDir + "\\" + FileName));
                sw.Write("<?xml version=\"1.0\" encoding=\"utf-8\" ?><Settings><" + AppName + "></" + AppName + "></Settings>");
                sw.Close();
                SettingsDoc.Load(SettingsDir + "\\" + FileName);
            }
            // If the application element is missing, it is appended under the first Settings
            // element. That Settings element is created at document level when none exists.
            AppNode = SettingsDoc.SelectSingleNode("//Settings/" + AppName);
            if (AppNode == null)
            {
                AppNode = SettingsDoc.SelectSingleNode("//Settings");
                if (AppNode == null)
                    AppNode = SettingsDoc.AppendChild(SettingsDoc.CreateElement("Settings"));
                AppNode = AppNode.AppendChild(SettingsDoc.CreateElement(AppName));
            }
        }
        protected void Save()
        {
            SettingsDoc.Save(SettingsDir + "\\" + FileName);
        }
        /// <summary>
        /// Updates the first child of parent with the matching name, or appends a new one. For
        /// example, ("Last File", "a.txt") writes &lt;Last_File&gt;a.txt&lt;/Last_File&gt;.
        /// </summary>
        public void SetSetting(string name, string value, Category parent)
        {
            bool flag = false;
            name = name.Replace(' ', '_');
            foreach (XmlElement elem in parent.Node.ChildNodes)
            {
                if (elem.Name == name)
                {
                    elem.InnerText = value;
                    flag = true;
                    break;
                }
            }
            if (!flag)
            {
                XmlElement elem = SettingsDoc.CreateElement(name);
                elem.InnerText = value;
                parent.Node.AppendChild(elem);
            }
            Save();
        }
        /// <summary>
        /// Without a category, settings sit directly under the application element.
        /// </summary>
        public void SetSetting(string name, string value)
        {
            SetSetting(name, value, new Category(AppNode));
        }
        public void SetSetting(string name, bool value, Category parent)
        {
            SetSetting(name, value.ToString(), parent);
        }
        public void SetSetting(string name, bool value)
        {
            SetSetting(name, value.ToString(), new Category(AppNode));
        }
        /// <summary>
        /// Only direct children of parent are searched, and null is returned when none has the
        /// name.
        /// </summary>
        public string GetSetting(string name, Category parent)
        {
            name = name.Replace(' ', '_');
            foreach (XmlElement elem in parent.Node.ChildNodes)
            {
                if (elem.Name == name)
                    return elem.InnerText;
            }
            return null;
        }
        public string GetSetting(string name)
        {
            return GetSetting(name, new Category(AppNode));
        }
        /// <summary>
        /// Any case of true, false, 1 or 0 is accepted. Other text throws.
        /// </summary>
        public bool GetBool(string name, Category parent)
        {
            try
            {
                // SetSetting stores bool.ToString() ("True"), which XmlConvert reads only lowercased.
                return XmlConvert.ToBoolean(GetSetting(name, parent).ToLower());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public bool GetBool(string name)
        {
            try
            {
                // With a missing setting, ToLower on null throws NullReferenceException.
                return XmlConvert.ToBoolean(GetSetting(name, new Category(AppNode)).ToLower());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// An existing category is returned as found, so repeated calls add nothing. The file is
        /// saved either way.
        /// </summary>
        public Category AddCategory(string name, Category parent)
        {
            name = name.Replace(' ', '_');
            // Only parent's own children are searched, so another category's element of that
            // name elsewhere in the file is not taken.
            XmlNode node = parent.Node.SelectSingleNode(name);
            if (node == null)
                node = parent.Node.AppendChild(SettingsDoc.CreateElement(name));
            Save();
            return new Category(node);
        }
        public Category AddCategory(string name)
        {
            return AddCategory(name, new Category(AppNode));
        }
        /// <summary>
        /// Unlike AddCategory, this returns null instead of creating a category, and it does not
        /// save.
        /// </summary>
        public Category GetCategory(string name, Category parent)
        {
            name = name.Replace(' ', '_');
            XmlNode node = parent.Node.SelectSingleNode(name);
            if (node != null)
                return new Category(node);
            return null;
        }
        public Category GetCategory(string name)
        {
            return GetCategory(name, new Category(AppNode));
        }
        public bool AddValueToCat(string value, Category parent, bool duplicates)
        {
            // A value counts as present only if a child holds exactly it. The non-short-circuit |
            // evaluates both sides either way.
            if (Array.IndexOf(GetCatValues(parent), value) < 0 | duplicates)
            {
                // Values go into children named ELEMENT, but GetCatValues and RemoveValueFromCat
                // read every child whatever its name. For example, adding "x" twice without
                // duplicates returns true and then false.
                XmlNode temp = parent.Node.AppendChild(SettingsDoc.CreateElement("ELEMENT"));
                temp.InnerText = value;
                Save();
                return true;
            }
            return false;
        }
        public bool AddValueToCat(string value, Category parent)
        {
            return AddValueToCat(value, parent, false);
        }
        /// <summary>
        /// Copying the children to a list first lets matches be removed without altering the
        /// ChildNodes collection being enumerated. Every child whose text equals value is removed,
        /// and the file is saved even when nothing matched.
        /// </summary>
        public bool RemoveValueFromCat(string value, Category parent)
        {
            bool flag = false;
            List<XmlElement> elems = new List<XmlElement>();
            foreach (XmlElement elem in parent.Node.ChildNodes)
                elems.Add(elem);
            foreach (XmlElement elem in elems)
            {
                if (elem.InnerText == value)
                {
                    parent.Node.RemoveChild(elem);
                    flag = true;
                }
            }
            Save();
            return flag;
        }
        public string[] GetCatValues(Category parent)
        {
            // Empty children are skipped, and the array is cut to the values found.
            string[] foo = new string[parent.Node.ChildNodes.Count];
            int fooindex = 0;
            foreach (XmlElement elem in parent.Node.ChildNodes)
            {
                if (elem.InnerText != "")
                {
                    foo[fooindex] = elem.InnerText;
                    fooindex++;
                }
            }
            // For example, children with texts "a", "" and "b" give the two-slot array {"a", "b"}.
            Array.Resize(ref foo, fooindex);
            return foo;
        }
    }
    /// <summary>
    /// Marks a place in the settings tree to pass to SettingsManager. Name and Value read the
    /// wrapped node directly.
    /// </summary>
    class Category
    {
        public XmlNode Node;

        public Category(XmlNode elem)
        {
            Node = elem;
        }
        public string Name
        {
            get
            {
                return Node.Name;
            }
        }
        public string Value
        {
            get
            {
                return Node.InnerText;
            }
            // Setting Value replaces the node's children with a single text node. The change
            // reaches the file only when a SettingsManager method next saves.
            set
            {
                Node.InnerText = value;
            }
        }
    }
}

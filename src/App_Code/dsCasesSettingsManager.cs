/*
 * Loads case-handling settings from DSCases.xml in a given folder and answers two questions from
 * them: which per-status options apply to a case type, and which incoming rule matches a message.
 * LoadFromFile fills one status list per case type and one list of incoming rules.
 * GetSettingsByCaseType picks one of the status lists. GetCaseSettings tries the incoming rules in
 * file order through KeywordsParse, which uses KeywordToRegEx to turn each keyword pattern into an
 * anchored regular expression. The constructor creates the lists empty, and later code only
 * appends to them, so their contents depend on LoadFromFile having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;

    public class dsCasesSettingsManager
    {
        /// <summary>
        /// LoadFromFile joins this file name to the system path with a backslash.
        /// </summary>
        private const string CASES_SETTINGS_FILE = "DSCases.xml";

        /// <summary>
        /// Folder used by the parameterless LoadFromFile; set through the constructor or the
        /// write-only SystemPath property.
        /// </summary>
        private string systemPath;

        /// <summary>
        /// Stays true until a loaded file gives this element any text other than exactly 1.
        /// </summary>
        public bool DefaultEmailForNewCases;

        /// <summary>
        /// One list per case type; GetSettingsByCaseType chooses among them from a numeric type.
        /// </summary>
        public dsCaseStatusSettings SupportCasesSettings;
        public dsCaseStatusSettings GeneralCasesSettings;
        public dsCaseStatusSettings PurchaseCasesSettings;
        public dsCaseStatusSettings ChangeCasesSettings;
        public dsCaseStatusSettings ProblemCasesSettings;
        public dsCaseStatusSettings IncidentCasesSettings;

        /// <summary>
        /// Incoming rules, tried in list order by GetCaseSettings.
        /// </summary>
        public dsIncomingCasesSettings IncomingCasesSettings;

        /// <summary>
        /// All lists start empty and non-null, so lookups made before a successful load, or without
        /// one, return empty settings instead of failing.
        /// </summary>
        public dsCasesSettingsManager()
        {
            this.DefaultEmailForNewCases = true;
            this.SupportCasesSettings = new dsCaseStatusSettings();
            this.GeneralCasesSettings = new dsCaseStatusSettings();
            this.PurchaseCasesSettings = new dsCaseStatusSettings();
            this.ChangeCasesSettings = new dsCaseStatusSettings();
            this.ProblemCasesSettings = new dsCaseStatusSettings();
            this.IncidentCasesSettings = new dsCaseStatusSettings();
            this.IncomingCasesSettings = new dsIncomingCasesSettings();
        }
        public dsCasesSettingsManager(string SystemPath) : this()
        {
            this.systemPath = SystemPath;
        }
        /// <summary>
        /// Casts the number to CaseType; any value not named among the six cases, including an
        /// out-of-range number, falls back to the general list.
        /// </summary>
        public dsCaseStatusSettings GetSettingsByCaseType(int caseType)
        {
           switch ((CaseType)caseType)
           {
               case CaseType.DS_CASE_TYPE_GENERAL:
                   return this.GeneralCasesSettings;
               case CaseType.DS_CASE_TYPE_SUPPORT:
                   return this.SupportCasesSettings;
               case CaseType.DS_CASE_TYPE_PURCHASE:
                   return this.PurchaseCasesSettings;
               case CaseType.DS_CASE_TYPE_CHANGE:
                   return this.ChangeCasesSettings;
               case CaseType.DS_CASE_TYPE_PROBLEM:
                   return this.ProblemCasesSettings;
               case CaseType.DS_CASE_TYPE_INCIDENT:
                   return this.IncidentCasesSettings;
               default:
                   return this.GeneralCasesSettings;
           }
        }
        /// <summary>
        /// Reads the CaseSettingsDoc root and fills each list in turn. Every exception is
        /// swallowed: a missing file leaves all defaults, and a missing element partway through
        /// stops the load but keeps the lists read so far. Entries are appended to the existing
        /// lists, so a second call adds a second copy of each entry.
        /// </summary>
        public void LoadFromFile(string SystemPath)
        {
            XmlReader xmlreader = null;
            try
            {
                string fileName = SystemPath + '\\' + CASES_SETTINGS_FILE;
                xmlreader = XmlReader.Create(fileName);
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlreader);
                // A file with a different root element loads nothing and raises no error.
                XmlNode node = doc["CaseSettingsDoc"];
                if (node != null)
                {
                    // A missing DefaultEmailForNewCases element throws here, so none of the lists
                    // get loaded.
                    this.DefaultEmailForNewCases = node["DefaultEmailForNewCases"].InnerText == "1" ? true : false;
                    
                    LoadStatusSettings(this.GeneralCasesSettings, node, "GeneralCasesSettings");
                    LoadStatusSettings(this.SupportCasesSettings, node, "SupportCasesSettings");
                    LoadStatusSettings(this.PurchaseCasesSettings, node, "PurchaseCasesSettings");
                    LoadStatusSettings(this.ChangeCasesSettings, node, "ChangeCasesSettings");
                    LoadStatusSettings(this.ProblemCasesSettings, node, "ProblemCasesSettings");
                    LoadStatusSettings(this.IncidentCasesSettings, node, "IncidentCasesSettings");
                    // Incoming rules come from the MailSettings element.
                    LoadIncomingCasesSettings(this.IncomingCasesSettings, node, "MailSettings");
                 }
            }
            catch (Exception exp)
            {
            }
            finally
            {
                // The reader is closed on both the success and the failure path.
                if (xmlreader != null) xmlreader.Close();
            }
        }
        /// <summary>
        /// Only the exact string 1 is true; 0, an empty string, true, or 1 with surrounding spaces
        /// all give false.
        /// </summary>
        private bool StrToBool(string value)
        {
            if (value == "1")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Convert.ToInt32 returns 0 for a null string. Empty or non-numeric text throws
        /// FormatException, and a value outside int range throws OverflowException; both yield
        /// defaultValue. For example, 42 gives 42 and abc gives the default.
        /// </summary>
        private int StrToIntDef(string value, int defaultValue)
        {
            try
            {
                return (Convert.ToInt32(value));
            }
            catch (Exception exp)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// Keywords hold alternatives separated by semicolons, and each alternative is a
        /// comma-separated list of patterns that must all match some whole word of text. The first
        /// alternative whose patterns all match makes the result true. For example, keywords
        /// invoice,over*;refund match Invoice overdue through the first alternative. Against Refund
        /// please, the first alternative fails on invoice, and refund then matches the word Refund.
        /// </summary>
        private bool KeywordsParse(string text, string keywords)
        {
            string[] aKeyWords, aFraze;
            string[] words = null;
            string keyRule;
            Regex rg;
            // A trailing semicolon or comma produces an empty pattern, ^$, which matches only an
            // empty word.
            aFraze = keywords.Split(';');
            // Words are split on whitespace only, so punctuation stays attached: the word overdue
            // with a period after it does not match the pattern overdue.
            words = Regex.Split(text, @"\s+");
            bool phraseFound = false;
            int frazeIndex = 0;
            while (!phraseFound && frazeIndex < aFraze.Length)
            {
                string Fraze = aFraze[frazeIndex];
                aKeyWords = Fraze.Split(',');
                int keywordsIndex = 0;
                bool keywordsFound = true;
                while (keywordsFound && keywordsIndex < aKeyWords.Length)
                {
                    int wordsIndex = 0;
                    bool found = false;
                    keyRule = KeywordToRegEx(aKeyWords[keywordsIndex]);
                    // The loop stops at the first word that matches; because the pattern is
                    // anchored at both ends, it must match the whole word.
                    for (; !found && wordsIndex < words.Length; wordsIndex++)
                    {
                        rg = new Regex(keyRule, RegexOptions.IgnoreCase);
                        found = rg.IsMatch(words[wordsIndex]);
                    }
                    keywordsFound = found;
                    // keywordsIndex advances only on a match, and a miss ends the inner loop
                    // through keywordsFound.
                    if (keywordsFound) keywordsIndex++;
                }
                phraseFound = keywordsFound;
                if (!phraseFound) frazeIndex++;
            }
            return phraseFound;
        }
        /// <summary>
        /// Escapes the keyword, turns the escaped * and ? back into the wildcards .* and ., and
        /// anchors the result. For example, inv?ice* becomes ^inv.ice.*$, while a literal dot stays
        /// escaped.
        /// </summary>
        private string KeywordToRegEx(string keyword)
        {
            return "^" + Regex.Escape(keyword).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }
        /// <summary>
        /// Returns the first incoming rule, in file order, whose keywords match the subject and
        /// text. It returns null when no rule matches or the list is empty. A rule with null or
        /// empty Keywords matches any message, so rules after it are never reached.
        /// </summary>
        public dsCaseSettings GetCaseSettings(string subject, string text)
        {
            bool foundCaseSettings = false;
            // The newline keeps the last word of the subject apart from the first word of the
            // text.
            string textForEnum = subject + '\n' + text;
            int i = 0;
            dsCaseSettings caseSettings = null;
            while (!foundCaseSettings && i < this.IncomingCasesSettings.Count)
            {
                caseSettings = this.IncomingCasesSettings[i];
                foundCaseSettings = (caseSettings.Keywords == null || caseSettings.Keywords == "") ? true : KeywordsParse(textForEnum, caseSettings.Keywords);
                i++;
            }
            if (foundCaseSettings)
            {
                return caseSettings;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Adds one dsCaseStatus per child element, in document order. Each child needs Mail,
        /// Template, Comment, Log, Show and Web elements; if one is missing, or the named subnode
        /// itself is missing, the code throws and LoadFromFile ends the whole load.
        /// </summary>
        private void LoadStatusSettings(dsCaseStatusSettings statusSettings, XmlNode node, string subNodeName)
        {
            dsCaseStatus caseStatus;
            XmlNode curNode = node[subNodeName];
            foreach (XmlNode subNode in curNode.ChildNodes)
            {
                caseStatus = statusSettings.Add();
                caseStatus.Mail = StrToBool(subNode["Mail"].InnerText);
                caseStatus.Template = subNode["Template"].InnerText;
                caseStatus.Comment = StrToBool(subNode["Comment"].InnerText);
                caseStatus.Log = StrToBool(subNode["Log"].InnerText);
                caseStatus.Show = StrToBool(subNode["Show"].InnerText);
                caseStatus.Web = StrToBool(subNode["Web"].InnerText);
            }
        }
        /// <summary>
        /// Adds one rule per child element in document order, which is also the order
        /// GetCaseSettings tries them. Numeric values that do not parse become 0, and this loader
        /// does not set Mail or Template.
        /// </summary>
        private void LoadIncomingCasesSettings(dsIncomingCasesSettings casesSettings, XmlNode node, string subNodeName)
        {
            dsCaseSettings caseSettings;

            XmlNode curNode = node[subNodeName];
            foreach (XmlNode subNode in curNode.ChildNodes)
            {
                caseSettings = casesSettings.Add();
                caseSettings.Keywords = subNode["Keywords"].InnerText;
                caseSettings.CaseAssignedTo = subNode["CaseAssignedTo"].InnerText;
                caseSettings.CaseCategory1 = StrToIntDef(subNode["CaseCategory1"].InnerText, 0);
                caseSettings.CaseCategory2 = StrToIntDef(subNode["CaseCategory2"].InnerText, 0);
                caseSettings.CaseCategory3 = StrToIntDef(subNode["CaseCategory3"].InnerText, 0);
                caseSettings.CaseGroupID = StrToIntDef(subNode["CaseGroupID"].InnerText, 0);
                caseSettings.CaseNotify = StrToBool(subNode["CaseNotify"].InnerText);
                caseSettings.CaseServiceID = subNode["CaseServiceID"].InnerText;
                caseSettings.CaseStatus = StrToIntDef(subNode["CaseStatus"].InnerText,0);
                caseSettings.CaseType = StrToIntDef(subNode["CaseType"].InnerText, 0);
            }
            
        }
        
        /// <summary>
        /// Loads from the path given to the constructor or set through SystemPath.
        /// </summary>
        public void LoadFromFile()
        {
            LoadFromFile(this.systemPath);
        }

        public string SystemPath
        {
            set { this.systemPath = value; }
        }
    }
    /// <summary>
    /// Status options for one case type, kept in file order.
    /// </summary>
    public class dsCaseStatusSettings : List<dsCaseStatus>
    {
        /// <summary>
        /// Creates an entry, appends it and returns it so the caller can fill it in place; the
        /// incoming-rule list below follows the same pattern.
        /// </summary>
        public dsCaseStatus Add()
        {
            dsCaseStatus statusSettings = new dsCaseStatus();
            base.Add(statusSettings);
            return statusSettings;
        }
    }
   // IncomingCasesSettings 
    public class dsIncomingCasesSettings : List<dsCaseSettings>
    {
        public dsCaseSettings Add()
        {
            dsCaseSettings caseSettings = new dsCaseSettings();
            base.Add(caseSettings);
            return caseSettings;
        }
    }
    /// <summary>
    /// One incoming rule as filled by LoadIncomingCasesSettings; within this code only Keywords is
    /// read, by GetCaseSettings.
    /// </summary>
    public class dsCaseSettings
    {
        #region Fields

        private string mail;
        private string keywords;
        private int caseGroupID;
        private string caseServiceID;
        private int caseCategory1;
        private int caseCategory2;
        private int caseCategory3;
        private string caseAssignedTo;
        private bool caseNotify;
        private int caseType;
        private int caseStatus;
        private string template;
	    #endregion
        #region Properties
    
	    public string Mail
        {
            get { return this.mail ; }
            set { this.mail = value; }
        }
	    public string Keywords
        {
            get { return this.keywords; }
            set { this.keywords = value; }
        }
	    public int CaseGroupID
        {
            get { return this.caseGroupID; }
            set { this.caseGroupID = value; }
        }
	    public string CaseServiceID
        {
            get { return this.caseServiceID ; }
            set { this.caseServiceID = value; }
        }
	    public int CaseCategory1
        {
            get { return this.caseCategory1; }
            set { this.caseCategory1 = value; }
        }
	    public int CaseCategory2
        {
            get { return this.caseCategory2; }
            set { this.caseCategory2 = value; }
        }
	    public int CaseCategory3
        {
            get { return this.caseCategory3; }
            set { this.caseCategory3 = value; }
        }
	    public string CaseAssignedTo
        {
            get { return this.caseAssignedTo; }
            set { this.caseAssignedTo = value; }
        }
	    public bool CaseNotify
        {
            get { return this.caseNotify; }
            set { this.caseNotify = value; }
        }
	    public int CaseType
        {
            get { return this.caseType; }
            set { this.caseType = value; }
        }
	    public int CaseStatus
        {
            get { return this.caseStatus; }
            set { this.caseStatus = value; }
        }
	    public string Template
        {
            get { return this.template; }
            set { this.template = value; }
        }
	    #endregion
       
    }
    /// <summary>
    /// Per-status options for one case type, filled by LoadStatusSettings, where an element holding
    /// exactly 1 means true.
    /// </summary>
    public class dsCaseStatus
    {
        #region Fields

        private bool mail;
        private string template;
        private bool comment;
        private bool log;
        private bool show;
        private bool web;

        #endregion
        #region Properties
	    public bool Mail
        {
            get { return this.mail ; }
            set { this.mail = value; }
        }
	    public string Template
        {
            get { return this.template; }
            set { this.template = value; }
        }
	    public bool Comment
        {
            get { return this.comment; }
            set { this.comment = value; }
        }
	    public bool Log
        {
            get { return this.log; }
            set { this.log = value; }
        }
	    public bool Show
        {
            get { return this.show; }
            set { this.show = value; }
        }
	    public bool Web
        {
            get { return this.web; }
            set { this.web = value; }
        }
	    #endregion
    }

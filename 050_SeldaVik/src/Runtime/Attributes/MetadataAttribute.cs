/*
 * Carries descriptive text for a member: system name, name, category and the optional fields
 * below. The five backed properties start as empty strings or, for Keywords, an empty array and
 * refuse null, so readers can use them without null checks. Name, Category, DisplayName,
 * Description and CommandSymbol are plain auto-properties that may hold null. No AttributeUsage is
 * declared, so the default rules apply.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    public class MetadataAttribute : Attribute
    {
        public String Name { get; set; }
        public String Category { get; set; }
        /// <summary>
        /// Readonly, so only the constructors set it; the parameterless one leaves it null.
        /// </summary>
        public readonly String SystemName;
        /// <summary>
        /// The three-argument constructor sets it to true; the parameterless one leaves it false
        /// unless a named argument sets it.
        /// </summary>
        public Boolean ShowInList;
        private String subCategory = "";
        private String author = "";
        private String[] keywords = new String[0];
        private String headerKey = "";
        private String help = "";

        public String SubCategory
        {
            get { return (this.subCategory); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("SubCategory");

                this.subCategory = value;
            }
        }

        public String Author
        {
            get { return (this.author); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Author");

                this.author = value;
            }
        }

        public String[] Keywords
        {
            get { return (this.keywords); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Keywords");

                this.keywords = value;
            }
        }

        public String HeaderKey
        {
            get { return (this.headerKey); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("HeaderKey");

                this.headerKey = value;
            }
        }

        public String Help
        {
            get { return (this.help); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Help");

                this.help = value;
            }
        }


        /// <summary>
        /// Names a return value (a node's output pin) rather than a node.
        /// </summary>
        public String DisplayName { get; set; }

        public String Description { get; set; }

        /// <summary>
        /// The short symbol an operator node shows in place of its name ("+", "*").
        /// </summary>
        public String CommandSymbol { get; set; }

        /// <summary>
        /// Leaves SystemName and Name null and ShowInList false; values come only from named
        /// arguments.
        /// </summary>
        public MetadataAttribute()
        {
        }

        /// <summary>
        /// Forwards with empty name and category, so ShowInList becomes true.
        /// </summary>
        public MetadataAttribute(String systemName)
            : this(systemName, "", "")
        {
        }

        public MetadataAttribute(String systemName, String name, String category)
        {
            // Checks run name, category, systemName, so with several nulls the exception names the
            // first in that order.
            if (name == null)
                throw new ArgumentNullException("name");

            if (category == null)
                throw new ArgumentNullException("category");

            if (systemName == null)
                throw new ArgumentNullException("systemName");

            this.Name = name;
            this.Category = category;
            this.SystemName = systemName;
            this.ShowInList = true;
        }
    }
}

/*
 * Represents one log entry as text, with every field set once in the constructor and never changed
 * afterwards. Equals and GetHashCode give the class value semantics over all nine fields. Two
 * items built from the same strings therefore count as the same key in a dictionary or a HashSet,
 * and as one item in Distinct.
 */
using System.Collections.Generic;

namespace SelteRo.Common2.Model.DnnLogging
{
    public class DnnLogItem
    {
        public string LogGUID { get; }
        public string LogFileID { get; }
        public string LogTypeCSSClass { get; }
        public string LogTypeFriendlyName { get; }
        public string LogUserName { get; }
        public string LogPortalName { get; }
        public string LogCreateDate { get; }
        public string Summary { get; }
        public string LogProperties { get; }

        public DnnLogItem(string logGUID, string logFileID, string logTypeCSSClass, string logTypeFriendlyName, string logUserName, string logPortalName, string logCreateDate, string summary, string logProperties)
        {
            LogGUID = logGUID;
            LogFileID = logFileID;
            LogTypeCSSClass = logTypeCSSClass;
            LogTypeFriendlyName = logTypeFriendlyName;
            LogUserName = logUserName;
            LogPortalName = logPortalName;
            LogCreateDate = logCreateDate;
            Summary = summary;
            LogProperties = logProperties;
        }

        /// <summary>
        /// Returns false for null and for any object that is not a DnnLogItem; the string ==
        /// compares by ordinal, case-sensitive value, and two null fields count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as DnnLogItem;
            return item != null &&
                   LogGUID == item.LogGUID &&
                   LogFileID == item.LogFileID &&
                   LogTypeCSSClass == item.LogTypeCSSClass &&
                   LogTypeFriendlyName == item.LogTypeFriendlyName &&
                   LogUserName == item.LogUserName &&
                   LogPortalName == item.LogPortalName &&
                   LogCreateDate == item.LogCreateDate &&
                   Summary == item.Summary &&
                   LogProperties == item.LogProperties;
        }

        public override int GetHashCode()
        {
            // Combines the same nine fields that Equals compares, so equal items always hash
            // alike; EqualityComparer returns 0 for a null field.
            var hashCode = 2041292320;
            // Each step computes hash * -1521134295 + fieldHash, which wraps around on overflow in
            // the default unchecked context; because the field order matters, swapping two
            // differing values gives a different hash.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LogGUID);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LogFileID);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LogTypeCSSClass);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LogTypeFriendlyName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LogUserName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LogPortalName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LogCreateDate);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Summary);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LogProperties);
            return hashCode;
        }
    }
}

/*
 * Holds the update preconditions for one model, with each value read from an XML attribute.
 * CreateDefault requires both external power and a charged battery. After deserializing, call
 * CheckAfterDeserialization: a missing ModelName attribute leaves the property null, and the
 * serializer does not reject that itself.
 */
using System;
using System.Xml.Serialization;

namespace BiosUpdateTool
{
    public sealed class BiosUpdateLimit
    {
        public static BiosUpdateLimit CreateDefault(string modelName)
        {
            if (string.IsNullOrEmpty(modelName))
            {
                throw new ArgumentException("String cannot be empty or null.", nameof(modelName));
            }
            return new BiosUpdateLimit { ModelName = modelName, RequirePower = true, RequireChargedBattery = true };
        }

        [XmlAttribute]
        public string ModelName { get; set; }

        [XmlAttribute]
        public bool RequirePower { get; set; }

        [XmlAttribute]
        public bool RequireChargedBattery { get; set; }

        /// <summary>
        /// Absent boolean attributes just leave their properties false, so only ModelName needs a
        /// check; a bad ModelName raises FormatException.
        /// </summary>
        public void CheckAfterDeserialization()
        {
            if (string.IsNullOrEmpty(ModelName))
            {
                throw new FormatException("The 'ModelName' attribute cannot be empty or null.");
            }
        }

        public override string ToString()
        {
            return $"ModelName: {ModelName}, RequirePower: {RequirePower}, RequireChargedBattery: {RequireChargedBattery}";
        }
    }
}

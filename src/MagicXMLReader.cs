/*
 * ReadBonuses picks a descriptor class from each element's name, then sets its fields by
 * reflection, one field per attribute, parsing numbers with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// Reads XML/magic: one element per bonus, named after its BonusTypes value, whose attributes are
/// the descriptor's arrays, one value per level separated by spaces.
/// </summary>
internal static class MagicXMLReader
{
    public static List<BaseMagicDescriptor> ReadBonuses()
    {
        var result = new List<BaseMagicDescriptor>();
        var doc = new XmlDocument();
        doc.LoadXml(Resources.Load<TextAsset>("XML/magic").text);
        foreach (XmlNode node in doc.DocumentElement.ChildNodes)
        {
            var element = node as XmlElement;
            // Comments and text between elements are skipped.
            if (element == null)
                continue;
            var type = (BonusTypes)Enum.Parse(typeof(BonusTypes), element.Name);
            BaseMagicDescriptor descriptor;
            switch (type)
            {
                case BonusTypes.Repair: descriptor = new RepairingMagicDescriptor(); break;
                case BonusTypes.Ressurection: descriptor = new RessurectMagicDescriptor(); break;
                case BonusTypes.Freeze: descriptor = new FreezeMagicDescriptor(); break;
                // Every type other than Repair, Ressurection and Freeze gets a meteor descriptor.
                default: descriptor = new MeteorMagicDescriptor(); break;
            }
            descriptor.type = type;
            foreach (XmlAttribute attr in element.Attributes)
            {
                // Each attribute must name a public instance field of the descriptor's class;
                // otherwise GetField returns null and reading FieldType throws.
                var field = descriptor.GetType().GetField(attr.Name);
                var values = attr.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The field's type picks the parse: string[] takes the parts as they are, int[]
                // parses integers, and any other type gets a float array, so "1 2.5" gives [1,
                // 2.5].
                if (field.FieldType == typeof(string[]))
                    field.SetValue(descriptor, values);
                else if (field.FieldType == typeof(int[]))
                    field.SetValue(descriptor, values.Select(v => int.Parse(v, CultureInfo.InvariantCulture)).ToArray());
                else
                    field.SetValue(descriptor, values.Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray());
            }
            result.Add(descriptor);
        }
        return result;
    }
}

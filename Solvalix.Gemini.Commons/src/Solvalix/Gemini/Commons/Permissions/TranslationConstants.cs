/*
 * Builds and parses translation keys of the form ENTITY_id_PROPERTY, mapping four translatable
 * entities and four property names to short codes. GetKey joins both codes with the id, and
 * GetEntityFromKey recovers only the entity from the text before the first underscore. An unmapped
 * entity, property or prefix throws ArgumentOutOfRangeException.
 */
using System;

namespace Solvalix.Gemini.Commons.Permissions
{
    public static class TranslationConstants
    {
        public static string GetKey(TranslatableEntities entity, string property, object id)
        {
            string entityKey = GetEntityKey(entity);
            string propertyKey = GetPropertyKey(property);

            // For example, Status, "Label" and 7 give "STUS_7_LAB". A null id formats as empty and
            // gives "STUS__LAB".
            return string.Format("{0}_{1}_{2}", entityKey, id, propertyKey);
        }

        private static string GetEntityKey(TranslatableEntities entity)
        {
            switch (entity)
            {
                case TranslatableEntities.CustomField:
                    return "CF";
                case TranslatableEntities.Status:
                    return "STUS";
                case TranslatableEntities.Priority:
                    return "PRTY";
                case TranslatableEntities.VetoMessage:
                    return "VETO";
                default: throw new ArgumentOutOfRangeException("entity", entity, null);
            }
        }

        public static TranslatableEntities GetEntityFromKey(string key)
        {
            // Reading up to the first underscore works because no entity code contains one. For a
            // key with no underscore, IndexOf returns -1 and Substring throws.
            string entityString = key.Substring(0, key.IndexOf("_"));

            switch (entityString)
            {
                case "CF":
                    return TranslatableEntities.CustomField ;
                case "STUS":
                    return TranslatableEntities.Status;
                case "PRTY":
                    return TranslatableEntities.Priority;
                case "VETO":
                    return TranslatableEntities.VetoMessage;
            }

            throw new ArgumentOutOfRangeException("key");
        }

        private static string GetPropertyKey(string property)
        {
            // Lowercasing makes the match case-insensitive, so "Label" and "LABEL" both give LAB.
            switch (property.ToLower())
            {
                case "label":
                    return "LAB";
                case "description":
                    return "DESC";
                case "tooltip":
                    return "TTP";
                case "comment":
                    return "COMT";
            }
            throw new ArgumentOutOfRangeException("property", property, null);
        }
    }
}

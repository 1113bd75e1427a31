/*
 * Decides whether a screen item counts as content rather than an attribute. For a custom field it
 * reads the field's ShowInAttributes flag. For an item type it checks a fixed set of layout and
 * button kinds.
 */
using Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class ScreensHelper
    {
        public static bool IsContent(BaseController controller, int customFieldId)
        {
            // An unknown id gives null here, and the method then returns false.
            var field = controller.CustomFieldManager.Get(customFieldId);
            if (field != null)
            {
                // A field is content exactly when it is not set to show among the attributes.
                return !field.Entity.ShowInAttributes;
            }
            return false;
        }

        public static bool IsContent(ItemAttributeVisibility field)
        {
            // Headings, HTML, labels, splitters, the spacer and the save and cancel buttons are
            // content; every other value returns false.
            switch (field)
            {
                case ItemAttributeVisibility.Heading:
                case ItemAttributeVisibility.HTML:
                case ItemAttributeVisibility.Label:
                case ItemAttributeVisibility.SaveButton:
                case ItemAttributeVisibility.CancelButton:
                case ItemAttributeVisibility.SplitterRow:
                case ItemAttributeVisibility.SplitterColumn: 
                case ItemAttributeVisibility.Spacer:
                case ItemAttributeVisibility.SaveAndNewButton:
                case ItemAttributeVisibility.SaveAndCloseButton:
                    return true;
                default:
                    return false;
            }
        }
    }
}

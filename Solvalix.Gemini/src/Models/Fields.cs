/*
 * Describes the editor fields a form renders. Every model shares the display settings on
 * BaseFieldModel and names, in TemplateFile, the Razor editor template that draws it; each
 * subclass constructor sets that path after the base constructor has emptied it. Several
 * subclasses keep a typed value (a bool, a nullable double or a nullable DateTime) and override
 * the string Value, so text that is read or written is converted through it. The combo-box branch
 * holds a list of ListItem options, which the list-box, auto-complete, SLA and checked-list
 * variants reuse. RepeatFieldModel combines two combo boxes, one for its interval unit and one for
 * its weekday.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Solvalix.Gemini.Models
{
    public class BaseFieldModel
    {
        public virtual int      Width { get; set; }
        public virtual string   Id { get; set; }
        public virtual string   Classes { get; set; }
        public virtual string   Value { get; set; }
        public virtual string   Title { get; set; }
        /// <summary>
        /// Only subclasses can choose the template; outside code can read the path but not change
        /// it.
        /// </summary>
        public string           TemplateFile { get; protected set; }
        public bool             Required { get; set; }
        public string           Validation { get; set; }
        public string           Tooltip { get; set; }
        public virtual string   TriggerValues { get; set; }
        public virtual string   CustomFieldTriggerValues { get; set; }
        public int              DependentOnField { get; set; }
        public bool             Hidden { get; set; }
        public string           Label { get; set; }
        public string           Extra { get; set; }

        /// <summary>
        /// Value is virtual, so this assignment already runs a subclass's override before that
        /// subclass's constructor body runs; DateFieldModel, for example, sees UseValue false and
        /// _format null at this point.
        /// </summary>
        public BaseFieldModel()
        {
            Value               = String.Empty;
            Id                  = String.Empty;
            TemplateFile        = String.Empty;
        }
    }

    public class HtmlFieldModel : BaseFieldModel
    {
        public string           Html { get; set; }

        public HtmlFieldModel()
        {
            TemplateFile        = "~/views/shared/editortemplates/html.cshtml";
        }
    }

    public class TextBoxFieldModel : BaseFieldModel
    {
        public int?             MaxLength { get; set; }
        public string           RegEx { get; set; }

        public TextBoxFieldModel()
        {
            TemplateFile        = "~/views/shared/editortemplates/textbox.cshtml";
            MaxLength           = null;
        }
    }

    public class ComboBoxFieldModel : BaseFieldModel
    {
        /// <summary>
        /// The options offered; the constructor starts this as an empty list.
        /// </summary>
        public virtual List<ListItem> Values { get; set; }
        /// <summary>
        /// Set by the auto-complete constructors; plain combo boxes leave it null.
        /// </summary>
        public int? ProjectId { get; set; }

        public ComboBoxFieldModel()
        {
            Values              = new List<ListItem>();
            TemplateFile        = "~/views/shared/editortemplates/combobox.cshtml";
        }
    }

    /// <summary>
    /// Keeps the combo box's empty Values list and only swaps the template.
    /// </summary>
    public class SLAFieldModel : ComboBoxFieldModel
    {
        public SLAFieldModel()
        {
            TemplateFile        = "~/views/shared/editortemplates/SLA.cshtml";
        }
    }

    public class RepeatFieldModel : BaseFieldModel
    {
        public int                  Interval { get; set; }
        public ComboBoxFieldModel   IntervalType { get; set; }
        public int                  RepeatOnNumber { get; set; }
        public ComboBoxFieldModel   RepeatDays { get; set; }
        public int                  Maximum { get; set; }
        public bool                 WeekdaysOnly { get; set; }

        /// <summary>
        /// Builds both sub-fields with fixed options: three interval units, and a day list with a
        /// blank first entry followed by the seven weekdays from Sunday to Saturday.
        /// </summary>
        public RepeatFieldModel()
        {
            TemplateFile                = "~/views/shared/editortemplates/Repeat.cshtml";
            IntervalType                = new ComboBoxFieldModel();
            // Replaces the empty list that the ComboBoxFieldModel constructor already made with
            // another empty list, so the start is the same.
            IntervalType.Values         = new List<ListItem>();
            IntervalType.Values.Add(new ListItem { ItemId = "days", ItemLabel = "days", ItemText = "days" });
            IntervalType.Values.Add(new ListItem { ItemId = "weeks", ItemLabel = "weeks", ItemText = "weeks" });
            IntervalType.Values.Add(new ListItem { ItemId = "months", ItemLabel = "months", ItemText = "months" });
            IntervalType.Classes        = "no-chosen";
            RepeatDays                  = new ComboBoxFieldModel();
            RepeatDays.Values           = new List<ListItem>();
            // Gives the day list an empty option ahead of the weekdays.
            RepeatDays.Values.Add(new ListItem { ItemId = "", ItemLabel = "", ItemText = "" });
            RepeatDays.Values.Add(new ListItem { ItemId = "sunday", ItemLabel = "Sunday", ItemText = "Sunday" });
            RepeatDays.Values.Add(new ListItem { ItemId = "monday", ItemLabel = "Monday", ItemText = "Monday" });
            RepeatDays.Values.Add(new ListItem { ItemId = "tuesday", ItemLabel = "Tuesday", ItemText = "Tuesday" });
            RepeatDays.Values.Add(new ListItem { ItemId = "wednesday", ItemLabel = "Wednesday", ItemText = "Wednesday" });
            RepeatDays.Values.Add(new ListItem { ItemId = "thursday", ItemLabel = "Thursday", ItemText = "Thursday" });
            RepeatDays.Values.Add(new ListItem { ItemId = "friday", ItemLabel = "Friday", ItemText = "Friday" });
            RepeatDays.Values.Add(new ListItem { ItemId = "saturday", ItemLabel = "Saturday", ItemText = "Saturday" });
            RepeatDays.Classes          = "no-chosen";
        }
    }
    
    public class HtmlEditorFieldModel : BaseFieldModel
    {
        public HtmlEditorFieldModel()
        {
            TemplateFile                = "~/views/shared/editortemplates/htmleditor.cshtml";
        }
    }

    public class AttachmentFieldModel : BaseFieldModel
    {
        public bool Multiple { get; set; }

        public AttachmentFieldModel()
        {
            TemplateFile        = "~/views/shared/editortemplates/attachment.cshtml";
        }
    }

    public class CheckBoxFieldModel : BaseFieldModel
    {
        public CheckBoxFieldModel()
        {
            TemplateFile        = "~/views/shared/editortemplates/checkbox.cshtml";
        }

        /// <summary>
        /// Has no storage of its own. Reads format Checked through ToJSBool(false), and writes
        /// parse the text into Checked with ToBool, so the string read back is Checked's form and
        /// not the text that was set.
        /// </summary>
        public override string Value
        {
            get
            {
                return Checked.ToJSBool(false);
            }

            set
            {
                Checked = value.ToBool();
            }
        }

        public bool             Checked { get; set; }
    }

    public class NumericFieldModel : BaseFieldModel
    {
        /// <summary>
        /// Another numeric field carried with this one, together with AssociatedSpacer; the
        /// constructor sets neither.
        /// </summary>
        public NumericFieldModel Associated { get; set; }
        public string AssociatedSpacer { get; set; }

        public NumericFieldModel()
        {
            TemplateFile        = "~/views/shared/editortemplates/numeric.cshtml";
        }

        public override string Value
        {
            get
            {
                if (NumericValue.HasValue)
                    return NumericValue.Value.ToString();
                return String.Empty;
            }
            
            set
            {
                NumericValue = value.HasValue() ? value.ToDouble() : ( double? )null;
            }
        }

        /// <summary>
        /// The limits and the decimal flag are only carried here; nothing in this class checks
        /// NumericValue against them.
        /// </summary>
        public bool             Decimal { get; set; }
        public double?          NumericValue { get; set; }
        public double?          MinValue { get; set; }
        public double?          MaxValue { get; set; }
    }

    public class DateFieldModel : BaseFieldModel
    {
        /// <summary>
        /// The getter rewrites the .NET format into a shorter token form for the template. It
        /// lower-cases the format first, then maps dd to d, mm to m and yyyy or yy to Y, so
        /// "dd/MM/yyyy" becomes "d/m/Y". Because of the lower-casing, month MM and minute mm both
        /// end up as m. The getter needs a non-null stored format, since it calls ToLower on it.
        /// </summary>
        public string Format
        {
            get
            {
                return _format.ToLower().Replace("dd", "d").Replace("mm", "m").Replace("yyyy", "Y").Replace("yy", "Y");
            }

            set
            {
                _format = value;
            }
        }

        /// <summary>
        /// The raw .NET format as given; Value parses and formats with this, never with the
        /// rewritten Format.
        /// </summary>
        private string          _format;

        public DateFieldModel(string format)
        {
            TemplateFile        = "~/views/shared/editortemplates/date.cshtml";
            Format              = format;
            // Starts in typed mode, where Value goes through DateValue.
            UseValue            = false;
        }

        /// <summary>
        /// With UseValue set, the text is kept unchanged in the base property. Otherwise it lives
        /// in DateValue, and reading formats it with _format; a null _format falls back to the
        /// default DateTime format.
        /// </summary>
        public override string Value
        {
            get
            {
                if (UseValue)
                    return base.Value;

                if (DateValue.HasValue)
                    return DateValue.Value.ToString(_format);

                return String.Empty;
            }

            set
            {
                if (UseValue)
                    base.Value      = value;
                else
                {
                    // Text that fails HasValue clears the date without any parsing.
                    if (!value.HasValue())
                        DateValue   = null;
                    else
                    {
                        try
                        {
                            DateTime parsed;
                            // Tries the exact format in the current culture first, and skips that
                            // try when _format is null. On no match, DateTime.Parse makes a looser
                            // second attempt, and only if that throws does the catch leave
                            // DateValue null.
                            DateValue = _format != null && DateTime.TryParseExact(value, _format, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed) ? parsed : DateTime.Parse(value);
                        }
                        catch
                        {
                            DateValue = null;
                        }
                    }
                }
            }
        }

        public DateTime?        DateValue { get; set; }
        /// <summary>
        /// Changing UseValue later does not move data between base.Value and DateValue; each mode
        /// reads only its own store.
        /// </summary>
        public bool             UseValue { get; set; }
    }

    public class AutoCompleteComboBoxFieldModel : ComboBoxFieldModel
    {
        /// <summary>
        /// Classes has no value before this line, so appending yields " no-chosen
        /// auto-complete-chosen" with its leading space.
        /// </summary>
        public AutoCompleteComboBoxFieldModel(int? projectId) { ProjectId = projectId;Classes = Classes + " no-chosen auto-complete-chosen"; }
    }

    public class ListBoxFieldModel : ComboBoxFieldModel
    {
        public virtual List<string> SelectValues{ get; set; }
        public virtual int      Rows { get; set; }
        public virtual bool     Multiselect { get; set; }

        /// <summary>
        /// Starts with no selected values and five rows.
        /// </summary>
        public ListBoxFieldModel()
        {
            SelectValues        = new List<string>();
            Rows                = 5;
            TemplateFile        = "~/views/shared/editortemplates/listbox.cshtml";
        }
    }

    public class AutoCompleteListBoxFieldModel : ListBoxFieldModel
    {
        /// <summary>
        /// Same Classes append as the combo-box variant, added on top of the list box's defaults.
        /// </summary>
        public AutoCompleteListBoxFieldModel(int? projectId) { ProjectId = projectId; Classes = Classes + " no-chosen auto-complete-chosen"; }
    }

    public class CheckedListBoxFieldModel : ListBoxFieldModel
    {
        /// <summary>
        /// Keeps the list box's defaults and only swaps the template.
        /// </summary>
        public CheckedListBoxFieldModel()
        {
            TemplateFile        = "~/views/shared/editortemplates/checkedlistbox.cshtml";
        }
    }
}

/*
 * Builds lookup tables that map CSS class names such as "type-3" to colours or image paths, and
 * renders them as CSS rules on demand. Initialise loads types, statuses, priorities, severities,
 * projects and test types through MetaManager and ProjectManager, and adds 36 generated resource
 * hues. GetColorStyles and GetImageStyles turn one group into rule text and store it in _cache per
 * group and style property. MapColor picks, for an issue, a class name matching one of these
 * rules. The tables are fixed once built; a fresh Instance after ReInitialize reloads them.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Extensibility.Apps;
using System.Collections.Generic;
using System.Linq;

using System;
using System.Text;

using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Infrastructure.Helpers;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class ScriptManager : Singleton<ScriptManager>
    {
        #region "Properties"
        /// <summary>
        /// Outer keys are "Type", "Status", "Priority", "Severity", "Project" and "Resource". Inner
        /// keys are CSS class names and values are the colours held on each entity.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _colors;
        /// <summary>
        /// Holds image paths under "TestType" and "Planner", with inner keys that are CSS class
        /// names.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _images;
        /// <summary>
        /// Holds rendered rule text keyed "{group}-{styleProperty}". Colour and image groups share
        /// this cache, and their group names differ, so their keys do not clash.
        /// </summary>
        private Dictionary<string, string> _cache;
        #endregion

        #region "Constructors"
        public ScriptManager()
        {
            Initialise();
        }
        #endregion

        #region "Methods"
        private void Initialise()
        {
            // The managers are used only inside this block, before the cache provider is disposed.
            using (var cacheProvider = GeminiApp.Cache())
            {
                var context = GeminiApp.GeminiContext();
                var userContext = GeminiApp.UserContext();

                var metaManager = new MetaManager(cacheProvider, userContext, context);
                var projectManager = new ProjectManager(cacheProvider, userContext, context);

                var issueType = metaManager.TypeGetAll();
                var issueStatus = metaManager.StatusGetAll();
                var issuePriority = metaManager.PriorityGetAll();
                var issueSeverity = metaManager.SeverityGetAll();
                var project = projectManager.GetAll();
                var testType = metaManager.TestTypeGetAll();

                _colors = new Dictionary<string, Dictionary<string, string>>(5);
                _images = new Dictionary<string, Dictionary<string, string>>(5);
                _cache = new Dictionary<string, string>();

                // Dictionary.Add throws on a duplicate key, so each id must appear once per list.
                var dictionary = new Dictionary<string, string>(issueType.Count);
                foreach (var item in issueType)
                {
                    dictionary.Add(string.Format("type-{0}", item.Entity.Id), item.Entity.Color);
                }
                _colors.Add("Type", dictionary);

                dictionary = new Dictionary<string, string>(issueStatus.Count);
                foreach (var item in issueStatus)
                {
                    dictionary.Add(string.Format("status-{0}", item.Entity.Id), item.Entity.Color);
                }
                _colors.Add("Status", dictionary);

                dictionary = new Dictionary<string, string>(issuePriority.Count);
                foreach (var item in issuePriority)
                {
                    dictionary.Add(string.Format("priority-{0}", item.Entity.Id), item.Entity.Color);
                }
                _colors.Add("Priority", dictionary);

                dictionary = new Dictionary<string, string>(issueSeverity.Count);
                foreach (var item in issueSeverity)
                {
                    dictionary.Add(string.Format("severity-{0}", item.Entity.Id), item.Entity.Color);
                }
                _colors.Add("Severity", dictionary);

                dictionary = new Dictionary<string, string>(project.Count);
                foreach (var item in project)
                {
                    dictionary.Add(string.Format("project-{0}", item.Entity.Id), item.Entity.Color);
                }
                _colors.Add("Project", dictionary);

                // For i from 0 to 35 the hue is i*10, covering 0 to 350 degrees at full saturation
                // and brightness 0.7. For example, i=0 gives #FF6666 and i=12 (hue 120) gives
                // #66FF66.
                dictionary = new Dictionary<string, string>(32);
                for (int i = 0; i < 36; i++)
                {
                    var color = ColorFromAhsb(255, i * 10, 1f, 0.7f);
                    var hex = string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
                    dictionary.Add(string.Format("resource-{0}", i), hex);
                }

                _colors.Add("Resource", dictionary);

                dictionary = new Dictionary<string, string>(testType.Count);
                foreach (var item in testType)
                {
                    dictionary.Add(string.Format("testtype-{0}", item.Entity.Id), item.FullImagePath);
                }
                _images.Add("TestType", dictionary);

                // Merges type, priority and status icons into one group. The prefixes t, p and s
                // keep equal ids from different lists apart.
                dictionary = new Dictionary<string, string>(issueType.Count + issuePriority.Count);
                foreach (var item in issueType)
                {
                    dictionary.Add(string.Format("plan-icon-t{0}", item.Entity.Id), item.FullImagePath);
                }
                foreach (var item in issuePriority)
                {
                    dictionary.Add(string.Format("plan-icon-p{0}", item.Entity.Id), item.FullImagePath);
                }
                foreach (var item in issueStatus)
                {
                    dictionary.Add(string.Format("plan-icon-s{0}", item.Entity.Id), item.FullImagePath);
                }
                _images.Add("Planner", dictionary);
            }
        }

        /// <summary>
        /// Concatenates the six colour groups in a fixed order; image groups are not included.
        /// </summary>
        public string GetAllColorStyles(string styleProperty)
        {
            return GetColorStyles("Type", styleProperty)
                + GetColorStyles("Status", styleProperty)
                + GetColorStyles("Priority", styleProperty)
                + GetColorStyles("Severity", styleProperty)
                + GetColorStyles("Project", styleProperty)
                + GetColorStyles("Resource", styleProperty);
        }

        /// <summary>
        /// Same shape as GetColorStyles, but each value becomes a url(). For example, group
        /// "TestType" with "background-image" gives rules like ".testtype-2
        /// {background-image:url('path') !important;}".
        /// </summary>
        public string GetImageStyles(string property, string styleProperty)
        {
            if (!_images.ContainsKey(property))
            {
                return string.Empty;
            }

            var key = string.Format("{0}-{1}", property, styleProperty);

            if (!_cache.ContainsKey(key))
            {
                var styles = new StringBuilder(1000);
                var colours = _images[property];
                foreach (var color in colours)
                {
                    styles.AppendFormat(".{0} {{{1}:url('{2}') !important;}}", color.Key, styleProperty, color.Value);
                }

                _cache.Add(key, styles.ToString());
            }

            return _cache[key];
        }

        /// <summary>
        /// For group "Type" and "background-color", an entry type-3 → #FF0000 renders ".type-3
        /// {background-color:#FF0000 !important;}". An unknown group returns an empty string and is
        /// not cached.
        /// </summary>
        public string GetColorStyles(string property, string styleProperty)
        {
            if (!_colors.ContainsKey(property))
            {
                return string.Empty;
            }

            var key = string.Format("{0}-{1}", property, styleProperty);

            if (!_cache.ContainsKey(key))
            {
                var styles = new StringBuilder(1000);
                var colours = _colors[property];
                foreach (var color in colours)
                {
                    styles.AppendFormat(".{0} {{{1}:{2} !important;}}", color.Key, styleProperty, color.Value);
                }

                // The text is built outside the lock, so two threads may both build it. The second
                // check under the Singleton's shared _syncRoot lets only the first add it to the
                // cache.
                lock (_syncRoot)
                {
                    if (!_cache.ContainsKey(key))
                    {
                        _cache.Add(key, styles.ToString());
                    }
                }
            }

            return _cache[key];
        }

        /// <summary>
        /// Interpolates each RGB channel on its own. Amount 0 gives from and 1 gives to, and the
        /// byte cast truncates fractions.
        /// </summary>
        private System.Drawing.Color Lerp(System.Drawing.Color from, System.Drawing.Color to, float amount)
        {
            // Start colours as lerp-able floats
            var sr = (float)from.R;
            var sg = (float)from.G;
            var sb = (float)from.B;

            // End colours as lerp-able floats
            var er = (float)to.R;
            var eg = (float)to.G;
            var eb = (float)to.B;

            // Lerp the colours to get the difference
            var r = (byte)this.Lerp(sr, er, amount);
            var g = (byte)this.Lerp(sg, eg, amount);
            var b = (byte)this.Lerp(sb, eb, amount);

            // Return the new colour
            return System.Drawing.Color.FromArgb(r, g, b);
        }

        private float Lerp(float start, float end, float amount)
        {
            var difference = end - start;
            var adjusted = difference * amount;
            return start + adjusted;
        }

        /// <summary>
        /// Chooses a palette slot from the position of id in ids, using a longer table as the list
        /// grows. For example, ids [5, 9, 12] has count 3, so the first table is used; id 9 sits at
        /// index 1, giving 6. IndexOf finds the first occurrence, and count includes repeats.
        /// Beyond 36 entries the index wraps with % 36.
        /// </summary>
        private int GetColorNumber(int id, IList<int> ids)
        {
            var colorIndexes7Random = new int[] { 0, 6, 12, 18, 27 };
            var colorIndexes11Random = new int[] { 0, 3, 5, 7, 11, 14, 18, 21, 24, 30 };
            var colorIndexes30Random = new int[] { 0, 3, 5, 7, 11, 14, 18, 21, 24, 30,
                                                   2, 4, 6, 9, 16, 20, 23, 27, 33, 35 };
            var colorIndexes = new int[] { 0, 3, 5, 7, 11, 14, 18, 21, 24, 30,
                                                   2, 4, 6, 9, 16, 20, 23, 27, 33, 35,
                                                   1, 8, 12, 19, 17, 22, 25, 28, 32, 34,
                                                   10, 13, 15, 21, 26, 29, 31 };
            var count = ids.Count;

            if (count < 6)
                return colorIndexes7Random[ids.IndexOf(id)];

            if (count < 11)
                return colorIndexes11Random[ids.IndexOf(id)];

            if (count < 21)
                return colorIndexes30Random[ids.IndexOf(id)];

            if (count <= 36)
                return colorIndexes[ids.IndexOf(id)];

            return colorIndexes[ids.IndexOf(id) % 36];
        }

        /// <summary>
        /// Returns a CSS class name meant to match a key in _colors. Any unlisted property falls
        /// back to the status colour. Resource and Component stay "color-unknown" when the issue
        /// has none.
        /// </summary>
        public string MapColor(IssueDto item, string colorByProperty, IList<IssueDto> issueDtos = null)
        {
            var color = "color-unknown";

            switch (colorByProperty)
            {
                case "Type": color = "type-" + item.Entity.TypeId; break;
                case "Project": color = "project-" + item.Entity.ProjectId; break;
                case "Severity": color = "severity-" + item.Entity.SeverityId; break;
                case "Priority": color = "priority-" + item.Entity.PriorityId; break;
                case "Resource":
                    if (item.Resources.Any())
                    {
                        var assinee = item.Resources.First();
                        // With issueDtos, the slot depends on where the first assignee's user id
                        // falls among all resources of all issues. Without issueDtos, it is the id
                        // modulo 36.
                        var resourceId = issueDtos != null ? GetColorNumber(assinee != null ? assinee.User.Entity.Id : 0, issueDtos.SelectMany(i => i.Resources).Select(r => r.User.Entity.Id).ToList()) : assinee.Entity.Id % 36;
                        color = "resource-" + resourceId;
                    }
                    break;
                case "Component":
                    if (item.Components.Any())
                    {
                        var component = item.Components.First();
                        // Components reuse the "resource-" palette, using the same position or
                        // modulo rule as resources.
                        var resourceId = issueDtos != null ? GetColorNumber(component.Entity.Id, issueDtos.SelectMany(i => i.Components).Select(r => r.Entity.Id).ToList()) : component.Entity.Id % 36;
                        color = "resource-" + resourceId;
                    }
                    break;
                default: color = "status-" + item.Entity.StatusId; break;
            }

            return color;
        }

        /// <summary>
        /// Converts alpha, hue in degrees (0 to 360), saturation and brightness (both 0 to 1) to
        /// RGB. Values out of range throw ArgumentOutOfRangeException.
        /// </summary>
        public static System.Drawing.Color ColorFromAhsb(int a, float h, float s, float b)
        {
            if (0 > a || 255 < a)
            {
                throw new ArgumentOutOfRangeException("a", a, "InvalidAlpha");
            }
            if (0f > h || 360f < h)
            {
                throw new ArgumentOutOfRangeException("h", h, "InvalidHue");
            }
            if (0f > s || 1f < s)
            {
                throw new ArgumentOutOfRangeException("s", s, "InvalidSaturation");
            }
            if (0f > b || 1f < b)
            {
                throw new ArgumentOutOfRangeException("b", b, "InvalidBrightness");
            }

            // Zero saturation is grey: every channel is b*255, rounded by Convert.ToInt32, which
            // rounds halves to even.
            if (0 == s)
            {
                return System.Drawing.Color.FromArgb(a, Convert.ToInt32(b * 255), Convert.ToInt32(b * 255), Convert.ToInt32(b * 255));
            }

            float fMax, fMid, fMin;
            int iSextant, iMax, iMid, iMin;

            // fMax and fMin are the strongest and weakest channel levels. For b=0.7 and s=1, they
            // are 1.0 and 0.4.
            if (0.5 < b)
            {
                fMax = b - (b * s) + s;
                fMin = b + (b * s) - s;
            }
            else
            {
                fMax = b + (b * s);
                fMin = b - (b * s);
            }

            // The sextant is which 60-degree slice the hue is in. h is then reduced to an offset
            // in that slice, used to place the middle channel between fMin and fMax.
            iSextant = (int)Math.Floor(h / 60f);
            if (300f <= h)
            {
                h -= 360f;
            }
            h /= 60f;
            h -= 2f * (float)Math.Floor(((iSextant + 1f) % 6f) / 2f);
            if (0 == iSextant % 2)
            {
                fMid = h * (fMax - fMin) + fMin;
            }
            else
            {
                fMid = fMin - h * (fMax - fMin);
            }

            iMax = Convert.ToInt32(fMax * 255);
            iMid = Convert.ToInt32(fMid * 255);
            iMin = Convert.ToInt32(fMin * 255);

            // Each sextant puts the max, mid and min channels in a different R, G, B order. For
            // hue 0, b=0.7 and s=1, the default case gives (255, 102, 102). For hue 120, case 2
            // gives (102, 255, 102).
            switch (iSextant)
            {
                case 1:
                    return System.Drawing.Color.FromArgb(a, iMid, iMax, iMin);
                case 2:
                    return System.Drawing.Color.FromArgb(a, iMin, iMax, iMid);
                case 3:
                    return System.Drawing.Color.FromArgb(a, iMin, iMid, iMax);
                case 4:
                    return System.Drawing.Color.FromArgb(a, iMid, iMin, iMax);
                case 5:
                    return System.Drawing.Color.FromArgb(a, iMax, iMin, iMid);
                default:
                    return System.Drawing.Color.FromArgb(a, iMax, iMid, iMin);
            }
        }

        /// <summary>
        /// Fills 36 resource keys in six interleaved runs: keys 0, 6, 12 and so on, then 1, 7, 13
        /// and so on. Each run starts at an anchor colour and moves a fixed fraction toward the
        /// next anchor at every step. For example, the first run steps from red toward yellow.
        /// </summary>
        private Dictionary<string, string> GetColours()
        {
            var colours = new Dictionary<string, string>(36);

            var start = System.Drawing.Color.FromArgb(0xFF, 0, 0);
            var end = System.Drawing.Color.FromArgb(0xFF, 0xFF, 00);
            for (int i = 0; i < 36; i += 6)
            {
                start = this.Lerp(start, end, 0.35f);
                var hex = string.Format("#{0:X2}{1:X2}{2:X2}", start.R, start.G, start.B);
                colours.Add(string.Format("resource-{0}", i), hex);
            }

            start = System.Drawing.Color.FromArgb(0xFF, 0xFF, 00);
            end = System.Drawing.Color.FromArgb(0, 0xC8, 0x00);
            for (int i = 1; i < 36; i += 6)
            {
                start = this.Lerp(start, end, 0.2f);
                var hex = string.Format("#{0:X2}{1:X2}{2:X2}", start.R, start.G, start.B);
                colours.Add(string.Format("resource-{0}", i), hex);
            }

            start = System.Drawing.Color.FromArgb(0, 0xC8, 0x00);
            end = System.Drawing.Color.FromArgb(0, 0xFF, 0xFF);
            for (int i = 2; i < 36; i += 6)
            {
                start = this.Lerp(start, end, 0.3f);
                var hex = string.Format("#{0:X2}{1:X2}{2:X2}", start.R, start.G, start.B);
                colours.Add(string.Format("resource-{0}", i), hex);
            }

            start = System.Drawing.Color.FromArgb(0, 0xFF, 0xFF);
            end = System.Drawing.Color.FromArgb(0, 0x00, 0xFF);
            for (int i = 3; i < 36; i += 6)
            {
                start = this.Lerp(start, end, 0.15f);
                var hex = string.Format("#{0:X2}{1:X2}{2:X2}", start.R, start.G, start.B);
                colours.Add(string.Format("resource-{0}", i), hex);
            }

            start = System.Drawing.Color.FromArgb(0, 0x00, 0xFF);
            end = System.Drawing.Color.FromArgb(0xFF, 0x00, 0xFF);
            for (int i = 4; i < 36; i += 6)
            {
                start = this.Lerp(start, end, 0.35f);
                var hex = string.Format("#{0:X2}{1:X2}{2:X2}", start.R, start.G, start.B);
                colours.Add(string.Format("resource-{0}", i), hex);
            }

            start = System.Drawing.Color.FromArgb(0xFF, 0x00, 0xFF);
            end = System.Drawing.Color.FromArgb(0xB4, 0x00, 0);
            for (int i = 5; i < 36; i += 6)
            {
                start = this.Lerp(start, end, 0.25f);
                var hex = string.Format("#{0:X2}{1:X2}{2:X2}", start.R, start.G, start.B);
                colours.Add(string.Format("resource-{0}", i), hex);
            }

            return colours;
        }
        #endregion
    }
}

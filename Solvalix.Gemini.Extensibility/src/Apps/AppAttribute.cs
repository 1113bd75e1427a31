/*
 * Declares the class-level attributes that describe an app, plus one method-level attribute for
 * URLs. AppAttribute carries every app detail through a single constructor. The App2Attribute
 * subclasses each carry one detail on their own, so the same data can be given one attribute at a
 * time. The AppRequires... attributes are boolean flags. None of these set AllowMultiple, so each
 * can be applied at most once to a given class.
 */
using System;

namespace Solvalix.Gemini.Extensibility.Apps
{
    [AttributeUsage(AttributeTargets.Class)]
	public class AppAttribute : Attribute
	{
		/// <summary>
		/// AppGuid through AppKey have private setters, so they can only be given as constructor
		/// arguments. AppControlUrl, AppType and AppIcon have public setters, so they can also be
		/// set as named arguments where the attribute is applied.
		/// </summary>
		public string AppGuid { get; private set; }

		public string AppControlGuid { get; private set; }

		public string AppAuthor { get; private set; }

		public string AppName { get; private set; }

		public string AppDescription { get; private set; }

		public string AppKey { get; private set; }

		public string AppControlUrl { get; set; }

		public AppTypeEnum AppType { get; set; }

		public string AppIcon { get; set; }

		/// <summary>
		/// The optional parameters let callers omit the last two values: controlUrl is then empty
		/// and appIcon is "plugin".
		/// </summary>
		public AppAttribute(AppTypeEnum appType, string appGuid, string controlGuid, string appAuthor, string appName, string appDescription, string appKey, string controlUrl = "", string appIcon = "plugin")
		{
			AppType = appType;
			AppGuid = appGuid;
			AppControlGuid = controlGuid;
			AppAuthor = appAuthor;
			AppName = appName;
			AppDescription = appDescription;
			AppKey = appKey;
			AppControlUrl = controlUrl;
			AppIcon = appIcon;
		}
	}

    [AttributeUsage(AttributeTargets.Class)]
    public abstract class App2Attribute : Attribute
    {
        /// <summary>
        /// Holds the one string that each derived attribute carries. Its public setter also allows
        /// it to be set as a named argument.
        /// </summary>
        public string Value { get; set; }

        public App2Attribute(string value)
        {
            Value = value;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AppGuidAttribute : App2Attribute
    {
        public AppGuidAttribute(string value) : base(value)
        {

        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AppControlGuidAttribute : App2Attribute
    {
        public AppControlGuidAttribute(string value) : base(value)
        {

        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AppAuthorAttribute : App2Attribute
    {
        public AppAuthorAttribute(string value) : base(value)
        {

        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AppNameAttribute : App2Attribute
    {
        public AppNameAttribute(string value) : base(value)
        {

        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AppDescriptionAttribute : App2Attribute
    {
        public AppDescriptionAttribute(string value) : base(value)
        {

        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AppKeyAttribute : App2Attribute
    {
        public AppKeyAttribute(string value) : base(value)
        {

        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AppIconAttribute : App2Attribute
    {
        /// <summary>
        /// Icon and Value are both set from the same constructor argument, so they hold the same
        /// string unless one is later reassigned.
        /// </summary>
        public string Icon { get; set; }
        public AppIconAttribute(string icon) : base(icon)
        {
            Icon = icon;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AppControlUrlAttribute : App2Attribute
    {
        public AppControlUrlAttribute(string value) : base(value)
        {

        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AppTypeAttribute : App2Attribute
    {
        public AppTypeEnum Type { get; set; }

        /// <summary>
        /// Passes an empty string to the base because this attribute's data is the enum kept in
        /// Type. Value is therefore empty here.
        /// </summary>
        public AppTypeAttribute(AppTypeEnum type) : base(string.Empty)
        {
            Type = type;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AppVisibleToPortalUsersAttribute : App2Attribute
    {
        public bool Visible { get; set; }

        /// <summary>
        /// As with AppTypeAttribute, Value stays empty and the data is the bool in Visible.
        /// </summary>
        public AppVisibleToPortalUsersAttribute(bool visible) : base(string.Empty)
        {
            Visible = visible;
        }
    }

    // Attribute on method, to store Url of each method
    [AttributeUsage(AttributeTargets.Method)]
    public class AppUrlAttribute : Attribute
    {
        /// <summary>
        /// Unlike the other attributes in this file, this one targets methods, so each method can
        /// carry its own Url.
        /// </summary>
        public string Url { get; set; }

        public AppUrlAttribute(string url)
        {
            Url = url;
        }
    }

    // Attribute on the app class that determines whether the Settings button appears on the app details page
    [AttributeUsage(AttributeTargets.Class)]
    public class AppRequiresConfigScreenAttribute : Attribute
    {
        public bool Enabled { get; private set; }

        public AppRequiresConfigScreenAttribute(bool enabled)
        {
            Enabled = enabled;
        }
    }

    /// <summary>
    /// Abstract base for the four permission flags, which differ only by type. Asking reflection
    /// for this base type therefore returns all of them at once, while asking for a concrete type
    /// returns one permission kind.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class AppRequiresPermissionAttribute : Attribute
    {
        public bool Enabled { get; private set; }

        public AppRequiresPermissionAttribute(bool enabled)
        {
            Enabled = enabled;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AppRequiresViewPermissionAttribute : AppRequiresPermissionAttribute
    {
        public AppRequiresViewPermissionAttribute(bool enabled) : base(enabled) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AppRequiresEditPermissionAttribute : AppRequiresPermissionAttribute
    {
        public AppRequiresEditPermissionAttribute(bool enabled) : base(enabled) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AppRequiresCreatePermissionAttribute : AppRequiresPermissionAttribute
    {
        public AppRequiresCreatePermissionAttribute(bool enabled) : base(enabled) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AppRequiresDeletePermissionAttribute : AppRequiresPermissionAttribute
    {
        public AppRequiresDeletePermissionAttribute(bool enabled) : base(enabled) { }
    }
}

namespace BrariVan.Core.SystemNotification {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// This class is abstract to allow for developers to build their own token maps specific to a type of order.
    /// </summary>
    public abstract class NotificationTemplateTokenMap {

        /// <summary>
        /// Each delegate gives the formatted value of one token at the moment it is read.
        /// </summary>
        protected delegate string GetFormattedValueDelegate();

        protected Dictionary<string, GetFormattedValueDelegate> _formattedValueDelegateMap = new Dictionary<string, GetFormattedValueDelegate>();

        /// <summary>
        /// The abstract initializer runs from the base constructor, before any derived constructor
        /// body, so derived fields set in constructors are not yet assigned then.
        /// </summary>
        public NotificationTemplateTokenMap() {
            InitializeFormattedValueDelegateMap();
        }

        protected abstract void InitializeFormattedValueDelegateMap();

        public string this[string token] {
            get {
                // Braces are removed, so "{Name}" and "Name" look up the same key.
                string tokenKey = token.Replace("{", String.Empty).Replace("}", String.Empty);

                // An unknown key throws KeyNotFoundException, and a null token throws before the
                // lookup.
                GetFormattedValueDelegate formattedValueDelegate = this._formattedValueDelegateMap[tokenKey];
                string formattedValue = formattedValueDelegate();

                // If null, the default value should be the empty string for that token.  Unmapped tokens
                // will be left alone within the content.
                //
                if(formattedValue == null) {
                    formattedValue = String.Empty;
                }

                return formattedValue;
            }
        }

    }
}

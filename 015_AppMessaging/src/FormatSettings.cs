using System;
using System.Globalization;

namespace App.Messaging
{
    /// <summary>
    /// What a connection was built from: its name, the culture values are read and written in (and
    /// the fallback culture), and the types of its data access and its dialect.
    /// </summary>
    internal sealed class FormatSettings
    {
        private string name;
        private CultureInfo culture = CultureInfo.InvariantCulture;
        private CultureInfo fallbackCulture = CultureInfo.InvariantCulture;
        private Type sourceType;
        private Type targetType;

        public string GetName()
        {
            return this.name;
        }

        public void SetName(string value)
        {
            this.name = value;
        }

        public CultureInfo GetCulture()
        {
            return this.culture;
        }

        public void SetCulture(CultureInfo value)
        {
            this.culture = value;
        }

        public CultureInfo GetFallbackCulture()
        {
            return this.fallbackCulture;
        }

        public void SetFallbackCulture(CultureInfo value)
        {
            this.fallbackCulture = value;
        }

        public Type GetSourceType()
        {
            return this.sourceType;
        }

        public void SetSourceType(Type value)
        {
            this.sourceType = value;
        }

        public Type GetTargetType()
        {
            return this.targetType;
        }

        public void SetTargetType(Type value)
        {
            this.targetType = value;
        }
    }
}

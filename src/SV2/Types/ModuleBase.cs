using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using SV2.Types.Extensions;

namespace SV2.Types
{
    /// <summary>
    /// Common part of the pipeline modules: the ModuleID (a new one for each new module) and the
    /// module's settings. Links are declared by the derived modules.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class ModuleBase<TSettings> : IModule where TSettings : class, IDeepCloneable, new()
    {
        protected ModuleBase()
        {
            ModuleID = Guid.NewGuid();
            Settings = new TSettings();
        }

        [DataMember]
        public Guid ModuleID { get; set; }

        [DataMember]
        public TSettings Settings { get; set; }

        public abstract object DeepClone();

        public abstract bool CanConnect(ModuleEndpoint endPoint, Type moduleType);

        /// <summary>
        /// Compares ModuleID and Settings; links are left to the derived modules.
        /// </summary>
        public virtual bool Equals(IModule other)
        {
            return other is ModuleBase<TSettings> module
                && ModuleID == module.ModuleID
                && Equals(Settings, module.Settings);
        }

        public override bool Equals(object obj) => Equals(obj as IModule);

        public override int GetHashCode()
        {
            int hashCode = ModuleID.GetHashCode();
            return ((hashCode << 2) | (hashCode >> 30)) + (Settings?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} #{1}, Settings = {{{2}}}", GetType().Name, ModuleID, Settings);
        }

        /// <summary>
        /// Copies ModuleID and a deep copy of Settings into obj.
        /// </summary>
        protected ModuleBase<TSettings> DeepClone(ModuleBase<TSettings> obj)
        {
            if (obj == null)
            {
                return null;
            }
            obj.ModuleID = ModuleID;
            obj.Settings = Settings.DeepCloneInferred();
            return obj;
        }

        protected static string FormatIDsFromModuleCollection(IEnumerable<IModule> modules)
        {
            return modules == null ? string.Empty : string.Join(", ", modules.Select(p => p?.ModuleID.ToString() ?? "null"));
        }
    }
}

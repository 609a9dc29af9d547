/*
 * Configuration item named "state" for a bus: read-writeable, string-typed, deduced and
 * unarchived, used to read and control the bus.
 */
using Galsanor.Config;
using Galsanor.Meters;

namespace Galsanor.Core.Runtime {
    public class BusControlCfgItem : CItem {

        public const string DefaultName = "state";

        public BusControlCfgItem(CBus Owner) 
            : base(Owner, null, DefaultName, OpcArchiveType.undefined, 
            "контроль и управление шиной", OPCAccess.READWRITEABLE, 
            typeof(string), "", 1, "", TagKind.deduced, "") { }
    }
}

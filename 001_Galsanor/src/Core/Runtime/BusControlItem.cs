using Galsanor.Config;
using System;
using System.Collections.Generic;

namespace Galsanor.Core.Runtime {
    public class BusControlItem : Item {

        public BusControlItem(BusControlCfgItem cfgNode) : base(cfgNode) {
            cfgNode.RuntimeElement = this;
        }

        internal void Update() { // рантаймовый элемент контроль/упраление шиной к конфиг. элементу в Bus
            Value = (cfgNode.Parent.RuntimeElement as Bus).State;
            Quality = OPCQuality.GOOD;
            TimeStamp = DateTime.UtcNow;
            DataServer.Instance.DAsrv_SetItemValue(daHandle, Value, (short)Quality, TimeStamp);
        }

        internal bool Write(object value) {// рантаймовый элемент контроль/упраление шиной к конфиг. элементу bus6/4 обработка команды
            return (cfgNode.Parent.RuntimeElement as Bus).DoControl(value.ToString());
        }
        
        public override bool IsAppendableTo(List<Item> itGroup) { // этот тег не используется в группировках
            return false;
        }
    }
}

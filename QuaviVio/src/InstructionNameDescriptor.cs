/*
 * Shows one instruction in a property grid as a single read-only string property, named after the
 * instruction type and filed under "Command-" plus that name; its value is the instruction's
 * ToString().
 */
using System;
using System.ComponentModel;

namespace QuaviVio
{
    //property descriptors for transfer instructions to propertygrid
    public class InstructionNameDescriptor : PropertyDescriptor
    {
        protected Instruction _inst;

        public InstructionNameDescriptor(Instruction inst)
            : base("Command Infomation", new Attribute[]{
                new CategoryAttribute("Command-" + inst.InstType.Name),
                new DisplayNameAttribute(inst.InstType.Name)})
        {
            _inst = inst;
        }

        #region override
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override Type ComponentType
        {
            get { return typeof(string); }
        }

        /// <summary>
        /// The component argument is ignored; the value always comes from the instruction captured
        /// in the constructor.
        /// </summary>
        public override object GetValue(object component)
        {
            return _inst.ToString();
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override Type PropertyType
        {
            get { return typeof(string); }
        }

        public override void ResetValue(object component)
        {

        }

        /// <summary>
        /// Empty because the property is read-only, so edits from the grid are dropped.
        /// </summary>
        public override void SetValue(object component, object value)
        {

        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
        #endregion
    }
}

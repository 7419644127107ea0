/*
 * The properties panel hands a plain object to the grid as it is. It wraps an IPropertyContainer
 * in ContainerDescriptor, which builds a fixed list of descriptors once. For an Instruction that
 * list starts with a name entry, then holds one string-typed entry per property name; for a
 * Program the robot's descriptors are appended. Edits go through the container's SetValue, and
 * afterwards the grid refreshes and PropertyChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DorveNia;
using QuaviVio;

namespace AllaRia
{
    /// <summary>
    /// The properties panel: a property grid over an IPropertyContainer. An instruction shows its
    /// command text and its parameters, the program its own properties and the robot's names.
    /// </summary>
    internal class PropertiesEditor : Panel
    {
        private PropertyGrid _grid;

        /// <summary>
        /// Raised after a value was edited.
        /// </summary>
        public event PropertyChanged PropertyChanged;

        public PropertiesEditor()
        {
            _grid = new PropertyGrid();
            _grid.Dock = DockStyle.Fill;
            _grid.ToolbarVisible = false;
            // Fires only after the grid has stored a value, so refused values do not reach
            // listeners.
            _grid.PropertyValueChanged += new PropertyValueChangedEventHandler(grid_PropertyValueChanged);
            Controls.Add(_grid);
        }

        public object Object
        {
            set
            {
                IPropertyContainer container = value as IPropertyContainer;
                // The wrapper makes the grid show the descriptors built below instead of the
                // container's public members. Null, or any other object, is passed to the grid
                // unchanged.
                _grid.SelectedObject = container == null ? value : new ContainerDescriptor(container);
            }
        }

        private void grid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Every row is read again, not only the edited one, before listeners are told.
            _grid.Refresh();
            if (PropertyChanged != null)
                PropertyChanged();
        }

        private class ContainerDescriptor : CustomTypeDescriptor
        {
            private PropertyDescriptorCollection _props;

            public ContainerDescriptor(IPropertyContainer container)
            {
                // The list is fixed here; if a container's property names change, Object must be
                // set again.
                List<PropertyDescriptor> props = new List<PropertyDescriptor>();
                if (container is Instruction)
                    props.Add(new InstructionNameDescriptor((Instruction)container));
                foreach (string name in container.PropertyNames)
                    props.Add(new ContainerPropertyDescriptor(container, name));
                if (container is Program)
                    props.AddRange(((Program)container).Robot.PropertyDescriptorArray);
                _props = new PropertyDescriptorCollection(props.ToArray());
            }

            public override PropertyDescriptorCollection GetProperties()
            {
                return _props;
            }

            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                return _props;
            }

            /// <summary>
            /// The descriptors ignore the component passed to them and use their own container, so
            /// this descriptor serves as the owner.
            /// </summary>
            public override object GetPropertyOwner(PropertyDescriptor pd)
            {
                return this;
            }
        }

        /// <summary>
        /// One property of the container, edited as text; a number out of its range or a name
        /// that is not a choice is refused by the container.
        /// </summary>
        private class ContainerPropertyDescriptor : PropertyDescriptor
        {
            private IPropertyContainer _container;

            public ContainerPropertyDescriptor(IPropertyContainer container, string name)
                : base(name, null)
            {
                _container = container;
            }

            public override string Category
            {
                // Instruction parameters are grouped under "Command-" plus the type name, e.g.
                // "Command-Motor"; anything else goes under "Program".
                get { return _container is Instruction ? "Command-" + _container.Name : "Program"; }
            }

            public override string Description
            {
                get
                {
                    // Only integer properties show a range: a property X with Min 0 and Max 100
                    // reads "X: 0 to 100".
                    if (_container.GetValueType(Name) != DorveNia.ValueType.Integer)
                        return Name;
                    return Name + ": " + _container.MinValue(Name) + " to " + _container.MaxValue(Name);
                }
            }

            public override TypeConverter Converter
            {
                get
                {
                    // A new converter is built on each read, so the choices reflect the
                    // container's current list, e.g. subs added since.
                    if (_container.GetValueType(Name) == DorveNia.ValueType.Enumerate)
                        return new ChoiceConverter(_container.GetEnumValues(Name));
                    return new StringConverter();
                }
            }

            public override Type ComponentType
            {
                get { return typeof(ContainerDescriptor); }
            }

            public override bool IsReadOnly
            {
                get { return false; }
            }

            public override Type PropertyType
            {
                // Every value travels as text; parsing and range checks are left to the container.
                get { return typeof(string); }
            }

            public override object GetValue(object component)
            {
                return _container.GetValueString(Name);
            }

            public override void SetValue(object component, object value)
            {
                // The container throws on a refused value, and the grid then reports the error
                // instead of raising PropertyValueChanged.
                _container.SetValue(Name, (string)value);
            }

            public override bool CanResetValue(object component)
            {
                // No reset is offered, and since nothing counts as changed from a default, no
                // value is shown in bold.
                return false;
            }

            public override void ResetValue(object component)
            {
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }

        private class ChoiceConverter : StringConverter
        {
            private string[] _choices;

            public ChoiceConverter(string[] choices)
            {
                _choices = choices;
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                // Exclusive: the grid offers only the listed names rather than free text.
                return true;
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return new StandardValuesCollection(_choices);
            }
        }
    }
}

/*
 * Declares attribute types that tag fields, properties, methods or types with inspector hints:
 * buttons, categories, labels, ordering, indentation, show or hide conditions, tooltips,
 * nullability and serialization exclusion. Nearly all of them only hold data set by their
 * constructors; reading and acting on that data is left to whatever inspects the attributes.
 * InspectorOrderAttribute.GetInspectorOrder is the one helper that reads an attribute from a
 * member. The obsolete types sit beside the attributes that replace them: InspectorDisplayIf
 * beside InspectorShowIf, InspectorNotDefaultConstructed beside InspectorNullable, and the
 * button's own name beside InspectorName.
 */
using System;
using System.Reflection;

namespace FullInspector {
    /// <summary>
    /// Inserts a Button into the inspector panel. The method will be invoked when
    /// the button is pressed.
    /// </summary>
    /// <remarks>
    /// <para>InspectorButton must be applied to a method.</para>
    /// <para>The InspectorAttributeName can be used to set the name of the button.</para>
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class InspectorButtonAttribute : Attribute {
        [Obsolete("Please use InspectorName to get the custom name of the button")]
        public string DisplayName;

        public InspectorButtonAttribute() {
        }

        [Obsolete("Please use InspectorName to set the name of the button")]
        public InspectorButtonAttribute(string displayName) {
        }
    }

    /// <summary>
    /// Add a category to the given field or property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class InspectorCategoryAttribute : Attribute {
        /// <summary>
        /// AllowMultiple is true, so a single member or type can carry several of these, each
        /// adding one category string.
        /// </summary>
        public string Category;

        public InspectorCategoryAttribute(string category) {
            Category = category;
        }
    }

    /// <summary>
    /// Pure marker with no members; only its presence on a field or property carries meaning.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InspectorCollapsedFoldoutAttribute : Attribute {
    }

    /// <summary>
    /// Takes one member name and has no operator. InspectorShowIfAttribute covers the same need
    /// with several names combined by a logical operator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    [Obsolete("Please use InspectorShowIfAttribute instead")]
    public sealed class InspectorDisplayIfAttribute : Attribute {
        public string ConditionalMemberName;

        public InspectorDisplayIfAttribute(string conditionalMemberName) {
            ConditionalMemberName = conditionalMemberName;
        }
    }

    /// <summary>
    /// Applies to classes, structs and interfaces rather than to members, and carries a display
    /// name for the decorated type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class InspectorDropdownNameAttribute : Attribute {
        public string DisplayName;

        public InspectorDropdownNameAttribute(string displayName) {
            DisplayName = displayName;
        }
    }

    /// <summary>
    /// Indents the content inside. When multiple indents are applied on
    /// a single line, they stack.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorIndentAttribute : Attribute, IInspectorAttributeOrder {
        /// <summary>
        /// Defaults to 100.0. Unlike the sealed attributes here, this class can be subclassed. The
        /// explicit interface property returns the current field value, so code that reads the
        /// order through IInspectorAttributeOrder sees any value set in the attribute usage.
        /// </summary>
        public double Order = 100.0;

        double IInspectorAttributeOrder.Order {
            get { return Order; }
        }
    }

    /// <summary>
    /// Methods are allowed targets, which is how a method marked with InspectorButton gets its
    /// label.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class InspectorNameAttribute : Attribute {
        public string DisplayName;

        public InspectorNameAttribute(string displayName) {
            DisplayName = displayName;
        }
    }

    /// <summary>
    /// Marker kept only for compatibility; InspectorNullableAttribute replaces it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    [Obsolete("Please use [InspectorNullable] instead of [InspectorNotDefaultConstructed]")]
    public sealed class InspectorNotDefaultConstructedAttribute : Attribute {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InspectorNullableAttribute : Attribute {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class InspectorOrderAttribute : Attribute {
        public double Order;

        public InspectorOrderAttribute(double order) {
            Order = order;
        }

        /// <summary>
        /// Returns the attribute's Order if the member has one, and double.MaxValue otherwise.
        /// Example: members with orders 1 and 5 plus one without the attribute give 1, 5 and
        /// MaxValue, so an ascending sort puts the unmarked member last.
        /// </summary>
        public static double GetInspectorOrder(MemberInfo memberInfo)
        {
            var attr = FullSerializer.Internal.fsPortableReflection.GetAttribute<InspectorOrderAttribute>(memberInfo);
            if (attr != null) return attr.Order;
            return double.MaxValue;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class InspectorShowIfAttribute : Attribute {
        /// <summary>
        /// The single-name constructor stores its argument through the write-only
        /// ConditionalMemberName setter, so both constructors fill this array. The single-name form
        /// also defaults Operator to AND.
        /// </summary>
        public string[] ConditionalMemberNames;
        public fiLogicalOperator Operator;

        public InspectorShowIfAttribute(string conditionalMemberName) {
            Operator = fiLogicalOperator.AND;
            ConditionalMemberName = conditionalMemberName;
        }

        public InspectorShowIfAttribute(fiLogicalOperator op, params string[] conditionalMemberNames) {
            Operator = op;
            ConditionalMemberNames = conditionalMemberNames;
        }

        /// <summary>
        /// Has no getter. Each assignment replaces the whole array with a one-element array holding
        /// the new name.
        /// </summary>
        public string ConditionalMemberName {
            set {
                ConditionalMemberNames = new string[] { value };
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class InspectorHideIfAttribute : Attribute {
        /// <summary>
        /// The single-name constructor fills only this field and leaves ConditionalMemberNames
        /// null, while the params constructor fills only the array. Unlike InspectorShowIf, the two
        /// forms land in different fields.
        /// </summary>
        public string ConditionalMemberName;
        public string[] ConditionalMemberNames;
        public fiLogicalOperator Operator;

        public InspectorHideIfAttribute(string conditionalMemberName) {
            Operator = fiLogicalOperator.AND;
            ConditionalMemberName = conditionalMemberName;
        }

        public InspectorHideIfAttribute(fiLogicalOperator op, params string[] conditionalMemberNames) {
            Operator = op;
            ConditionalMemberNames = conditionalMemberNames;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class InspectorTooltipAttribute : Attribute {
        public string Tooltip;

        public InspectorTooltipAttribute(string tooltip) {
            Tooltip = tooltip;
        }
    }

    /// <summary>
    /// Marker. InventoryItemBase.count in this document carries it to keep the runtime stack size
    /// out of serialized data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class NotSerializedAttribute : Attribute {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ShowInInspectorAttribute : Attribute {
    }
}

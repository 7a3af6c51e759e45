// Stand-in for the game's UI classes (the game is a host that is not rebuilt): plain elements and
// containers with just the members the plug-in touches; nothing is laid out or drawn.
using Microsoft.Xna.Framework;

namespace Candide.CandideUI
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public enum CandideTextStyle
    {
        Body,
        Header,
        TitleLarge
    }

    public sealed class Proportion
    {
        public static readonly Proportion Auto = new();
        public static readonly Proportion Fill = new();
    }

    public readonly record struct CandideThickness(int Left, int Top, int Right, int Bottom)
    {
        public CandideThickness(int all) : this(all, all, all, all)
        {
        }

        public CandideThickness(int horizontal, int vertical) : this(horizontal, vertical, horizontal, vertical)
        {
        }
    }

    public class CandideUiElement
    {
        public CandideUiElement Parent { get; internal set; }
        public bool Visible { get; set; } = true;
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public CandideThickness Margin { get; set; }
        public CandideThickness Padding { get; set; }
        public int? Width { get; set; }
        public int GridColumn { get; set; }
        public int GridRow { get; set; }
    }
}

namespace Candide.CandideUI.Containers
{
    public class CandideContainer : CandideUiElement
    {
        private readonly List<CandideUiElement> _children = [];

        public IReadOnlyList<CandideUiElement> Children => _children;

        public void AddChild(CandideUiElement child)
        {
            (child.Parent as CandideContainer)?.RemoveChild(child);
            _children.Add(child);
            child.Parent = this;
        }

        public bool RemoveChild(CandideUiElement child)
        {
            if (!_children.Remove(child))
                return false;
            child.Parent = null;
            return true;
        }
    }

    public sealed class CandideVerticalStackPanel : CandideContainer
    {
        public Proportion DefaultColumnProportion { get; set; }
    }

    public sealed class CandideGrid : CandideContainer
    {
        public Proportion DefaultColumnProportion { get; set; }
        public Proportion DefaultRowProportion { get; set; }
        public List<Proportion> ColumnsProportions { get; } = [];
    }
}

namespace Candide.CandideUI.Input
{
    public sealed class CandideCheckbox
    {
        private bool _isToggledOn;

        public event EventHandler<bool> Toggled;

        /// <summary>Setting a new value acts like a click: Toggled is raised with it.</summary>
        public bool IsToggledOn
        {
            get => _isToggledOn;
            set
            {
                if (_isToggledOn == value)
                    return;
                _isToggledOn = value;
                Toggled?.Invoke(this, value);
            }
        }
    }
}

namespace Candide.CandideUI.Components
{
    using Candide.CandideUI.Input;

    public enum CheckboxType
    {
        CheckBox
    }

    public sealed class CandideTextLabel : CandideUiElement
    {
        public string Text { get; set; }
        public CandideTextStyle TextStyle { get; set; }
        public Color TextColor { get; set; } = Color.White;
        public Color DisabledTextColor { get; set; } = Color.Gray;
        public bool Wrap { get; set; }
    }

    public sealed class CandideCheckboxLabel(CheckboxType type) : CandideUiElement
    {
        public CheckboxType Type { get; } = type;
        public string Text { get; set; }
        public CandideCheckbox Checkbox { get; } = new();
    }

    public sealed class ValueSpinnerValue<T>
    {
        public string Name { get; set; }
        public T Value { get; set; }
    }

    public sealed class CandideValueSpinner<T>(ValueSpinnerValue<T>[] values) : CandideUiElement
    {
        private ValueSpinnerValue<T> _value;

        public IReadOnlyList<ValueSpinnerValue<T>> Values { get; } = values;
        public string OnClickLeftOrRightSoundEvent { get; set; }

        public event EventHandler<ValueSpinnerValue<T>> OnValueChanged;

        /// <summary>Setting a new value acts like a click on an arrow: OnValueChanged is raised.</summary>
        public ValueSpinnerValue<T> Value
        {
            get => _value;
            set
            {
                if (ReferenceEquals(_value, value))
                    return;
                _value = value;
                OnValueChanged?.Invoke(this, value);
            }
        }
    }
}

namespace Candide.CandideUI.Components.Buttons
{
    public sealed class CandideIconLabelButton : CandideUiElement
    {
        public string Text { get; set; }
    }
}

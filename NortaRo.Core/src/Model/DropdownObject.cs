using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

    /// <summary>An in-player select menu. <see cref="StartIndex"/> is the item shown when the slide loads; choices
    /// write back to the bound variable per <see cref="Writes"/>.</summary>
    public sealed class DropdownObject : SlideObject, IVariableBound
    {
        private List<string> _items = new() { "Option 1", "Option 2", "Option 3" };
        private string _placeholder = "Select…";
        private string _variableName;
        /// <summary>
        /// -1 starts the dropdown with nothing chosen, which shows the placeholder.
        /// </summary>
        private int _selectedIndex = -1;
        private DropdownWrites _writes;
        private double _fontSize = 16;

        protected override string KindCore => "dropdown";

        /// <summary>The selectable items, in order; blank and whitespace-only entries are dropped and the rest trimmed.</summary>
        public List<string> Items
        {
            get => _items;
            set
            {
                // A null list is treated as empty. For example, { " A ", "", "B" } is stored as {
                // "A", "B" }.
                var cleaned = (value ?? new List<string>()).Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()).ToList();
                // The comparison is against the cleaned list, so input that only differs in blanks
                // or padding raises no change notification.
                if (_items.SequenceEqual(cleaned)) return;
                _items = cleaned;
                OnPropertyChanged(nameof(Items));
                // A selection past the new end is reset to -1, so StartIndex and ShownText never
                // index outside Items.
                if (_selectedIndex >= _items.Count) SelectedIndex = -1;
            }
        }

        /// <summary>Shown when nothing is selected; a null or blank placeholder makes item 0 the initial choice.</summary>
        public string Placeholder { get => _placeholder; set => SetProperty(ref _placeholder, string.IsNullOrWhiteSpace(value) ? null : value); }

        /// <summary>-1 for "no selection"; values below -1 are stored as -1.</summary>
        public int SelectedIndex { get => _selectedIndex; set => SetProperty(ref _selectedIndex, Math.Max(-1, value)); }

        public DropdownWrites Writes { get => _writes; set => SetProperty(ref _writes, value); }
        /// <summary>
        /// The font size is held to 6–72, so 100 is stored as 72.
        /// </summary>
        public double FontSize { get => _fontSize; set => SetProperty(ref _fontSize, Math.Clamp(value, 6, 72)); }
        public string VariableName { get => _variableName; set => SetProperty(ref _variableName, value); }

        /// <summary>The index a player displays when the slide loads: the chosen item, else item 0 when the author
        /// left no placeholder to show. -1 means "nothing chosen".</summary>
        public int StartIndex => SelectedIndex >= 0 && SelectedIndex < Items.Count
            ? SelectedIndex
            : Placeholder == null && Items.Count > 0 ? 0 : -1;

        /// <summary>The text the control shows: the start item, else the placeholder, else empty.</summary>
        public string ShownText => StartIndex >= 0 ? Items[StartIndex] : Placeholder ?? string.Empty;
    }

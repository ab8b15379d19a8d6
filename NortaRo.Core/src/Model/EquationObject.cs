/*
 * Stores an equation as LaTeX source with its font size, optional color and display flag, each
 * change raised through SetProperty like other slide objects.
 */
using System;
using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

    /// <summary>A math equation, authored as LaTeX.</summary>
    public sealed class EquationObject : SlideObject
    {
        private string _latex = @"x = \frac{-b \pm \sqrt{b^2 - 4ac}}{2a}";
        private double _fontSize = 32;
        private string _color;
        private bool _display = true;

        protected override string KindCore => "equation";
        /// <summary>
        /// Null is stored as empty, so readers of Latex never see null.
        /// </summary>
        public string Latex { get => _latex; set => SetProperty(ref _latex, value ?? string.Empty); }
        /// <summary>Em height in points (8–400).</summary>
        public double FontSize { get => _fontSize; set => SetProperty(ref _fontSize, Math.Clamp(value, 8, 400)); }
        public string Color { get => _color; set => SetProperty(ref _color, value); }
        public bool Display { get => _display; set => SetProperty(ref _display, value); }
    }

namespace NortaRo.Core.Model
{
    /// <summary>
    /// A place draggable objects may be dropped in a QuizDragging Interaction.
    /// </summary>
    public sealed class DropTarget : ModelObject
    {
        private string _label = string.Empty;
        /// <summary>
        /// The caption drawn at the target.
        /// </summary>
        public string Label { get { return _label; } set { SetProperty(ref _label, value, nameof(Label)); } }

        /// <summary>
        /// Default position to the right of the drag items' default spot, so new targets and new
        /// items do not overlap.
        /// </summary>
        private double _x = 300, _y = 20, _width = 160, _height = 80;
        /// <summary>
        /// The target's position and size in canvas pixels.
        /// </summary>
        public double X { get { return _x; } set { SetProperty(ref _x, value, nameof(X)); } }
        public double Y { get { return _y; } set { SetProperty(ref _y, value, nameof(Y)); } }
        /// <summary>
        /// Width and height are kept at one pixel or more, so a target never collapses to nothing
        /// and can always be hit.
        /// </summary>
        public double Width { get { return _width; } set { SetProperty(ref _width, Math.Max(1, value), nameof(Width)); } }
        public double Height { get { return _height; } set { SetProperty(ref _height, Math.Max(1, value), nameof(Height)); } }

        private string _objectId;
        public string ObjectId { get { return _objectId; } set { SetProperty(ref _objectId, value, nameof(ObjectId)); } }

        private int _capacity;
        /// <summary>
        /// How many items this target can hold; zero uses the interaction's default capacity behaviour.
        /// </summary>
        public int Capacity { get { return _capacity; } set { SetProperty(ref _capacity, Math.Max(0, value), nameof(Capacity)); } }
    }
}

using System.Collections.ObjectModel;

namespace NortaRo.Core.Model
{
    /// <summary>
    /// One draggable object in a QuizDragging Interaction.
    /// </summary>
    public sealed class DragItem : ModelObject
    {
        /// <summary>
        /// The ids of the drop targets this object may be dropped on.
        /// </summary>
        public ObservableCollection<string> TargetIds { get; set; } = new();

        private string _text = string.Empty;
        /// <summary>
        /// The object's label.
        /// </summary>
        public string Text { get { return _text; } set { SetProperty(ref _text, value, nameof(Text)); } }

        /// <summary>
        /// When this is set, the image is shown instead of Text.
        /// </summary>
        private string _imageAssetId;
        /// <summary>
        /// An optional image used instead of the text label.
        /// </summary>
        public string ImageAssetId { get { return _imageAssetId; } set { SetProperty(ref _imageAssetId, value, nameof(ImageAssetId)); } }

        /// <summary>
        /// Default resting place in canvas pixels, near the top-left corner.
        /// </summary>
        private double _x = 20, _y = 20;
        /// <summary>
        /// The object's position when it is at rest.
        /// </summary>
        public double X { get { return _x; } set { SetProperty(ref _x, value, nameof(X)); } }
        public double Y { get { return _y; } set { SetProperty(ref _y, value, nameof(Y)); } }

        /// <summary>
        /// Id of the slide object this item is linked to, if one is linked.
        /// </summary>
        private string _objectId;
        public string ObjectId { get { return _objectId; } set { SetProperty(ref _objectId, value, nameof(ObjectId)); } }
    }
}

/*
 * Question-slide ribbon tab that follows the main view model's question editor. Hook runs on each
 * DataContext change and keeps one QuestionOpened subscription, on the current editor only. When a
 * question opens, the tab selects itself in its parent ribbon. While its content is deferred, its
 * header and visibility are bound to the editor. Once the content is built, the feedback-master
 * drop-down is refilled from the editor's options each time it opens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Tabs
{
    /// <summary>
    /// Knowledge-check (question slide) ribbon tab.
    /// Shown when a question slide is selected; its header comes from the
    /// question editor.
    /// </summary>
    public partial class QuestionTab : Fluent.RibbonTabItem, ILazyRibbonTab
    {
        public const string LazyKeyTip = "JQ";
        /// <summary>
        /// Editor currently subscribed to, kept so that Hook can detach from it when the
        /// DataContext changes.
        /// </summary>
        QuestionEditorViewModel? _editor;

        public QuestionTab()
        {
            // Wired in both branches, so selecting the tab when a question opens works even while
            // the content is deferred.
            DataContextChanged += (_, _) => Hook();
            if (LazyRibbonTabs.Defer(this, string.Empty, LazyKeyTip))
            {
                // Header and visibility come from bindings while the content is deferred.
                SetBinding(HeaderProperty, new Binding(nameof(MainViewModel.QuestionEditor) + "." + nameof(QuestionEditorViewModel.TabHeader)));
                // When IsQuestionSlide is false, the converter yields Collapsed and hides the tab.
                SetBinding(VisibilityProperty, new Binding(nameof(MainViewModel.QuestionEditor) + "." + nameof(QuestionEditorViewModel.IsQuestionSlide))
                {
                    Converter = new BooleanToVisibilityConverter()
                });
            }
            else
            {
                InitializeComponent();
                FeedbackMasterButton.DropDownOpened += (_, _) => FillFeedbackMasters();
            }
        }
        public bool IsContentLoaded => _contentLoaded;
        public event EventHandler? ContentLoaded;
        public void LoadContent()
        {
            if (_contentLoaded) return;
            InitializeComponent();
            // Attached here for the deferred path, the same as the constructor's non-deferred
            // branch.
            FeedbackMasterButton.DropDownOpened += (_, _) => FillFeedbackMasters();
            ContentLoaded?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            LazyRibbonTabs.OnPropertyChanged(this, e);
        }

        void Hook()
        {
            // Detaching first stops the previous editor from keeping this tab alive through its
            // event and from raising duplicate selections.
            if (_editor is not null) _editor.QuestionOpened -= OnQuestionOpened;
            _editor = (DataContext as MainViewModel)?.QuestionEditor;
            if (_editor is not null) _editor.QuestionOpened += OnQuestionOpened;
        }

        void OnQuestionOpened(object? sender, EventArgs e)
        {
            // Bring the tab forward.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_editor?.IsQuestionSlide == true && Visibility == Visibility.Visible)
                {
                    var ribbon = FindRibbon();
                    if (ribbon is not null && ribbon.SelectedTabItem != this) ribbon.SelectedTabItem = this;
                }
            }), DispatcherPriority.Loaded);
        }

        Fluent.Ribbon? FindRibbon()
        {
            // Climbs to the logical parent, or to the visual parent where there is no logical one,
            // until it reaches a Ribbon; at the root it returns null.
            for (DependencyObject? o = this; o is not null; o = LogicalTreeHelperParent(o))
                if (o is Fluent.Ribbon r) return r;
            return null;
        }
        static DependencyObject? LogicalTreeHelperParent(DependencyObject d) => LogicalTreeHelper.GetParent(d) ?? VisualTreeHelper.GetParent(d);

        void FillFeedbackMasters()
        {
            // Rebuilt on every open so the check marks show which master is active now.
            FeedbackMasterButton.Items.Clear();
            var options = _editor?.Options;
            if (options is null) return;
            foreach (var m in options.FeedbackMasters)
            {
                // _editor is non-null here because the options were read from it.
                FeedbackMasterButton.Items.Add(new Fluent.MenuItem
                {
                    Header = m.Name, IsCheckable = true, IsChecked = m.IsActive,
                    Icon = FindResource("Icon.FeedbackMaster"),
                    Command = _editor!.ApplyFeedbackMasterCommand, CommandParameter = m
                });
            }
            FeedbackMasterButton.Items.Add(new Separator());
            FeedbackMasterButton.Items.Add(new Fluent.MenuItem { Header = "Edit Feedback Master...", Icon = FindResource("Icon.Edit"), Command = _editor!.EditFeedbackMasterCommand });
        }
    }
}

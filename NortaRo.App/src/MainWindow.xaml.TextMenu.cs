using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Fluent;
using NortaRo.App.ViewModels;
using NortaRo.Core.Model;
using NortaRo.Core.Text;

namespace NortaRo.App;

/// <summary>The text editor's context menu, mirroring the Home and Insert ribbons.</summary>
public partial class MainWindow
{
    /// <summary>
    /// Lets the canvas ask for the text editor's context menu.
    /// </summary>
    private void InstallTextEditorMenu()
    {
        Canvas.TextEditorMenuProvider = CreateTextEditorMenu;
    }

    /// <summary>
    /// Builds a fresh menu each time the canvas asks for one.
    /// </summary>
    public System.Windows.Controls.ContextMenu CreateTextEditorMenu()
    {
        // The DataContext is the view model, so bindings inside the menu resolve without the
        // canvas's context.
        var menu = new System.Windows.Controls.ContextMenu { DataContext = _vm };
        var cellItems = new List<Control>();
        Fluent.MenuItem Cmd(string header, string icon, string? gesture = null,
            ICommand? command = null, object? parameter = null)
        {
            // A null gesture becomes an empty string, so no gesture text appears.
            var item = new Fluent.MenuItem { Header = header, InputGestureText = gesture ?? string.Empty, Command = command, CommandParameter = parameter };
            item.SetResourceReference(System.Windows.Controls.MenuItem.IconProperty, "Icon." + icon);
            menu.Items.Add(item);
            return item;
        }
        // Rows and columns belong to the caret's table, so they only show while the
        // caret is in one. Built the ordinary way and then hidden when out of cells,
        // because the shared menu also serves non-table text.
        Fluent.MenuItem InCell(string header, string icon)
        {
            var item = new Fluent.MenuItem { Header = header };
            item.SetResourceReference(System.Windows.Controls.MenuItem.IconProperty, "Icon." + icon);
            cellItems.Add(item);
            return item;
        }

        // A cell command goes into its submenu, or into the cell group when it
        // is added to the menu itself.
        Fluent.MenuItem CellCommand(ItemsControl parent, string header, string icon,
            ICommand command, object? parameter = null)
        {
            var item = new Fluent.MenuItem { Header = header };
            item.SetResourceReference(System.Windows.Controls.MenuItem.IconProperty, "Icon." + icon);
            item.Click += (_, _) =>
            {
                // Commit the open text edit first so the table command sees it.
                Canvas.CommitTextEdit();
                if (command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            };
            // Items parented to the menu itself are collected in cellItems, so they are shown and
            // hidden with the rest of the cell group.
            if (parent is System.Windows.Controls.ContextMenu)
            {
                cellItems.Add(item);
            }
            else
            {
                parent.Items.Add(item);
            }
            return item;
        }

        Cmd("Cut", "Cut", "Ctrl+X", ApplicationCommands.Cut);
        Cmd("Copy", "Copy", "Ctrl+C", ApplicationCommands.Copy);
        Cmd("Paste", "Paste", "Ctrl+V", ApplicationCommands.Paste);
        // A separator opens the cell group, so hiding the group while no caret
        // is in a cell leaves no stray line.
        cellItems.Add(new System.Windows.Controls.Separator());
        var insert = InCell("Insert", "InsertRowBelow");
        CellCommand(insert, "Insert Columns to the Left", "InsertColumnLeft", _vm.TableColumnsCommand, "left");
        CellCommand(insert, "Insert Columns to the Right", "InsertColumnRight", _vm.TableColumnsCommand, "right");
        CellCommand(insert, "Insert Rows Above", "InsertRowAbove", _vm.TableRowsCommand, "above");
        CellCommand(insert, "Insert Rows Below", "InsertRowBelow", _vm.TableRowsCommand, "below");
        var delete = InCell("Delete", "Delete");
        CellCommand(delete, "Delete Columns", "DeleteColumn", _vm.TableColumnsCommand, "delete");
        CellCommand(delete, "Delete Rows", "DeleteRow", _vm.TableRowsCommand, "delete");
        CellCommand(delete, "Delete Table", "DeleteTable", _vm.DeleteTableCommand);
        var merge = CellCommand(menu, "Merge Cells", "MergeCells", _vm.MergeCellsCommand);
        var split = CellCommand(menu, "Split Cells", "SplitCells", _vm.SplitCellsCommand);
        // The cell group's visibility is set from the state when the menu is built. Opened
        // recomputes it because the same menu can open again later.
        foreach (var item in cellItems)
        {
            item.Visibility = Canvas.IsEditingTableCell ? Visibility.Visible : Visibility.Collapsed;
            menu.Items.Add(item);
        }
        menu.Items.Add(new System.Windows.Controls.Separator());
        Cmd("Font...", "Fonts", command: _vm.ShowFormatDialogCommand, parameter: "Font");
        Cmd("Paragraph...", "TextLeft", command: _vm.ShowFormatDialogCommand, parameter: "Paragraph");
        Cmd("Bullets", "BulletList", command: _vm.SetListCommand, parameter: "Bullet");
        Cmd("Numbering", "NumberList", command: _vm.SetListCommand, parameter: "Number");
        menu.Items.Add(new System.Windows.Controls.Separator());
        Cmd("Link...", "Hyperlink", "Ctrl+Shift+K", _vm.InsertHyperlinkCommand);
        var unlink = Cmd("Remove Link", "Unlink");
        // Passing nulls removes the hyperlink from the current text selection.
        unlink.Click += (_, _) => Canvas.ApplyHyperlink(null, null);
        menu.Items.Add(new System.Windows.Controls.Separator());
        Cmd("Format Shape...", "Settings", command: _vm.ShowFormatDialogCommand, parameter: "FormatShape");

        // Table entries only show while the caret is in a cell; the rest always apply.
        menu.Opened += (_, _) =>
        {
            // Remove Link is enabled only when the selection already has a link.
            unlink.IsEnabled = Canvas.HyperlinkSelection?.Existing is not null;
            bool inCell = Canvas.IsEditingTableCell;
            foreach (var item in cellItems)
            {
                item.Visibility = inCell ? Visibility.Visible : Visibility.Collapsed;
            }
            merge.IsEnabled = _vm.CanMergeCells;
            split.IsEnabled = _vm.CanSplitCells;
        };
        return menu;
    }
}

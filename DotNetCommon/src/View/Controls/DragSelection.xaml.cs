/*
 * Draws a rubber-band rectangle over a container grid and selects the items it sweeps across.
 * AttachDragSelection adds the control to the grid and hooks the press, move and release handlers.
 * A press on empty space arms a drag, and a move of at least the threshold starts it, captures the
 * mouse and shows the band. Later moves redraw the band and select or deselect items through
 * ProcessDragSelection. Items are found only through the point-lookup function, which works in the
 * selection element's coordinates, and are changed only through the ISelectableContainer. The
 * armed and started flags, the press point, the previous band and the swept-items list are shared
 * by these handlers and are cleared on release or cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DotNetCommon.Interfaces;
using DotNetCommon.Utils;
using JalraLia.NET.Common.Utils;

namespace DotNetCommon.View.Controls
{
    public partial class DragSelection : UserControl
    {
        /// <summary>
        /// Returns the item under a point given in _selectionElement coordinates, or null. It tells
        /// a press on an item from a press on empty space, and it also samples points inside the
        /// band.
        /// </summary>
        private readonly Func<Point, ISelectable> _getItemByMousePoint;
        private readonly Grid _containerGrid;
        private readonly FrameworkElement _selectionElement;
        private readonly ISelectableContainer _selectableContainer;
        /// <summary>
        /// Minimum travel from the press point, in device-independent units, before an armed drag
        /// becomes a visible band.
        /// </summary>
        private const int DragSelectionStartDistanceThreshold = 5;

        /// <summary>
        /// Set by a press on empty space and true while the drag is armed or running; it gates all
        /// move and release handling.
        /// </summary>
        private bool isDraggingSelectionRect = false;
        /// <summary>
        /// Set once the pointer has travelled the threshold; until then, moves only measure
        /// distance.
        /// </summary>
        private bool isDragInited = false;
        /// <summary>
        /// Press point in _containerGrid coordinates; it stays one corner of the band for the whole
        /// drag.
        /// </summary>
        private Point _prevMouseDownPoint;
        /// <summary>
        /// Items swept so far in this drag. DragSelectItems reselects all of them on each call, and
        /// DragDeSelectItems refills the list from the container's selection.
        /// </summary>
        private List<ISelectable> previoslyDragSelectedItems = new List<ISelectable>();

        public delegate void DragSelectionStartedHandler();
        public event DragSelectionStartedHandler OnDragSelectionStarted;

        public void FireDragSelectionStarted()
        {
            // Создали отдельное событие что бы подписчик мог вызывать данный метод
            if (this.OnDragSelectionStarted != null)
            {
                this.OnDragSelectionStarted();
            }
        }

        public delegate void DragSelectionFinishedHandler();
        public event DragSelectionFinishedHandler OnDragSelectionFinished;

        public void FireDragSelectionFinished()
        {
            if (this.OnDragSelectionFinished != null)
            {
                this.OnDragSelectionFinished();
            }
        }

        public static DragSelection AttachDragSelection(Grid containerGrid, FrameworkElement selectionElement, ISelectableContainer selectableContainer, Func<Point, ISelectable> findElementByMouseFunc)
        {
            // The constructor names every instance "DragSelection", so a child found under that
            // name means the grid already has one; the caller then gets null instead of a second
            // control.
            DragSelection existDragSelCtrl = containerGrid.FindChild<DragSelection>("DragSelection");
            if (existDragSelCtrl != null)
            {
                return null;
            }

            DragSelection newDragSelCtrl = new DragSelection(containerGrid, selectionElement, selectableContainer, findElementByMouseFunc);

            // The press is taken in the preview (tunnelling) phase, so it is seen before
            // descendants of the selection element handle it. Move and release are taken on the
            // grid, which keeps receiving them once it captures the mouse.
            selectionElement.PreviewMouseLeftButtonDown += newDragSelCtrl.LeftMouseDown;
            containerGrid.MouseLeftButtonUp += newDragSelCtrl.LeftMouseUp;
            containerGrid.MouseMove += newDragSelCtrl.MainGrid_MouseMove;

            containerGrid.Children.Add(newDragSelCtrl);
            return newDragSelCtrl;
        }

        public DragSelection(Grid containerGrid, FrameworkElement selectionElement, ISelectableContainer selectableContainer, Func<Point, ISelectable> findElementByMouseFunc)
        {
            Name = "DragSelection";
            _containerGrid = containerGrid;
            _selectionElement = selectionElement;
            _selectableContainer = selectableContainer;
            _getItemByMousePoint = findElementByMouseFunc;
            InitializeComponent();
        }

        /// <summary>
        /// Clears the flags, the swept list and the band as a release does, but it neither releases
        /// mouse capture nor raises the finished event.
        /// </summary>
        public void CancelPendingDragSelection()
        {
            ResetDragSelectionState();
        }

        private void LeftMouseDown(object sender, MouseEventArgs e)
        {
            Tracer.TraceWrite("Dragger LMB");
            var src = _selectionElement.HitTest(e.GetPosition(_selectionElement));
            if (src == null)
                return;
            // Walks from the hit visual up through its ancestors, so a press anywhere inside an
            // expander, a scroll bar or a column header leaves those controls working and never
            // arms a band.
            for (var el = src.VisualHit; el != null; el = VisualTreeHelper.GetParent(el))
            {
                // Если поймали нажатия на элементы - не обрабатывать
                if (el is
                    TreeListViewExpander ||
                    el is
                    System.Windows.Controls.Primitives.ScrollBar ||
                        el is System.Windows.Controls.GridViewHeaderRowPresenter)
                    return;
            }

            // Проверяем, выполняется ли клик в некоторую существующую ячейку
            var selectableItem = _getItemByMousePoint(e.GetPosition(_selectionElement));
            // Only a press on empty space arms the drag. The event is left unhandled either way,
            // so the ordinary press still proceeds.
            if (selectableItem == null)
            {
                Tracer.TraceWrite("Dragger preInit");
                _prevMouseDownPoint = e.GetPosition(_containerGrid);
                isDraggingSelectionRect = true;
            }
        }

        private void MainGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDraggingSelectionRect)
            {
                var newPoint = e.GetPosition(_containerGrid);
                if (isDragInited == false)
                {
                    // Example: a press at (10,10) and a move to (13,14) give a distance of 5,
                    // which meets the threshold, so the band starts. A move to (12,12) gives about
                    // 2.8 and keeps waiting.
                    if ((CalculateDistanceBetweenPoints(_prevMouseDownPoint, newPoint) >= DragSelectionStartDistanceThreshold))
                    {
                        Tracer.TraceWrite("MainGrid_MouseMove INITING DRAG");
                        // Capturing on the grid keeps move and release events arriving even after
                        // the pointer leaves it, so the band can be finished outside.
                        Mouse.Capture(_containerGrid);
                        this.InitDragSelectionRect(_prevMouseDownPoint, newPoint);
                        isDragInited = true;
                        return;
                    }
                }
                else
                {
                    // Moves made with the button already up are ignored; the drag then ends on the
                    // next release the grid receives.
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        Tracer.TraceWrite("MainGrid_MouseMove Dragging");
                        this.UpdateDragSelectionRect(_prevMouseDownPoint, newPoint);
                        ProcessDragSelection();
                    }
                }
                // Moves of an armed or running drag stay with the selection band.
                e.Handled = true;
                return;
            }
            e.Handled = false;
        }

        private void LeftMouseUp(object sender, MouseEventArgs e)
        {
            // Runs on any release while armed, including after a press that never moved far
            // enough, so the finished event can arrive without a started event.
            if (isDraggingSelectionRect)
            {
                this.ApplyDragSelectionRect();
                e.Handled = true;
            }
        }

        private Rect previousArea;

        /// <summary>
        /// Compares the current band with the band from the previous move, one edge at a time. When
        /// an edge moves outward, the strip along it is scanned and selected. When an edge moves
        /// inward and Shift is not held, everything outside the current band is deselected.
        /// </summary>
        private void ProcessDragSelection()
        {
            double x = Canvas.GetLeft(this.dragSelectionBorder);
            double y = Canvas.GetTop(this.dragSelectionBorder);
            var point = new Point(x, y);
            // The band sits on this control's canvas, but the lookup function expects
            // _selectionElement coordinates, so the corner is converted through screen
            // coordinates.
            point = _containerGrid.PointToScreen(point);
            point = _selectionElement.PointFromScreen(point);
            x = point.X;
            y = point.Y;
            double width = dragSelectionBorder.Width;
            double height = dragSelectionBorder.Height;

            var currentArea = new Rect(x, y, width, height);
            // The left edge moved out, so the band's left column is scanned from top to bottom.
            if (currentArea.X < previousArea.X && currentArea.Width > previousArea.Width)
            {
                this.DragSelectItems(currentArea, true);
            }

            if (currentArea.Width > previousArea.Width && currentArea.X == previousArea.X)
            {
                // The right edge moved out, so the scan column is placed at X + width, the new
                // right edge.
                var areaRight = new Rect(currentArea.X + width, currentArea.Y, width, height);
                this.DragSelectItems(areaRight, true);
            }


            // The top edge moved out, so the top row is scanned from left to right.
            if (currentArea.Y < previousArea.Y && currentArea.Height > previousArea.Height)
            {
                this.DragSelectItems(currentArea, false);
            }

            if (currentArea.Height > previousArea.Height && currentArea.Y == previousArea.Y)
            {
                // The bottom edge moved out, so the scan row is placed at Y + height.
                var areaBot = new Rect(currentArea.X, currentArea.Y + height, width, height);
                this.DragSelectItems(areaBot, false);
            }

            // With Shift held, the sweep only adds, so shrinking the band never deselects
            // anything.
            if (KeysState.IsShiftHold == true)
            {
                previousArea = currentArea;
                return;
            }
            
            if (currentArea.Width < previousArea.Width && currentArea.X == previousArea.X)
            {
                this.DragDeSelectItems(currentArea, true);
            }

            if (currentArea.X > previousArea.X && currentArea.Width < previousArea.Width)
            {
                this.DragDeSelectItems(currentArea, true);
            }

            if (currentArea.Height < previousArea.Height && currentArea.Y == previousArea.Y)
            {
                this.DragDeSelectItems(currentArea, false);
            }

            if (currentArea.Y > previousArea.Y && currentArea.Height < previousArea.Height)
            {
                this.DragDeSelectItems(currentArea, false);
            }

            previousArea = currentArea;
        }

        /// <summary>
        /// Выделение ячеек которые попадается на пути выделения
        /// </summary>
        /// <param name="dragArea"></param>
        /// <param name="verticalDirection"></param>
        private void DragSelectItems(Rect dragArea, bool verticalDirection)
        {
            // Samples one line at one-unit steps: a column at x when verticalDirection is true,
            // otherwise a row at y. Example: a column of height 3 at (40,10) probes (40,10),
            // (40,11) and (40,12).
            double x = dragArea.X;
            double y = dragArea.Y;

                if (verticalDirection)
                {
                    for (double i = y; i < y + dragArea.Height; i += 1)
                    {
                        var item = _getItemByMousePoint(new Point(x, i));
                        if (item != null)
                        {
                            if (previoslyDragSelectedItems.Contains(item) == false)
                            {
                                previoslyDragSelectedItems.Add(item);
                            }
                        }
                    }
                }
                else
                {
                    for (double k = x; k < x + dragArea.Width; k += 1)
                    {
                        var item = _getItemByMousePoint(new Point(k, y));
                        if (item != null)
                        {
                            if (previoslyDragSelectedItems.Contains(item) == false)
                            {
                                previoslyDragSelectedItems.Add(item);
                            }
                        }
                    }
                }

            // Every item swept so far in this drag is passed to SelectItem again, not only the
            // items this call found.
            foreach (var selItem in previoslyDragSelectedItems)
            {
                    _selectableContainer.SelectItem(selItem, false);
            }
        }

        /// <summary>
        /// Сброс выделения
        /// </summary>
        /// <param name="dragArea"></param>
        /// <param name="verticalDirection"></param>
        private void DragDeSelectItems(Rect dragArea, bool verticalDirection)
        {
            double x = dragArea.X;
            double y = dragArea.Y;

            // Starts from everything the container has selected, removes whatever lies inside the
            // band, and deselects what remains.
            var selectedItems = new List<ISelectable>();
            var deSelectedItems = new List<ISelectable>();
            deSelectedItems.AddRange(_selectableContainer.ISelectedItems);
            // Samples a grid with steps of 9 across and 14 down. Example: a band at (0,0) sized 30
            // by 20 is probed at x 0, 9, 18, 27 and y 0, 14, which is eight points.
            for (double k = x; k < x + dragArea.Width; k += 9)
            {
                for (double i = y; i < y + dragArea.Height; i += 14)
                {
                    var item = _getItemByMousePoint(new Point(k, i));
                    if (item != null)
                    {
                        if (selectedItems.Contains(item) == false)
                        {
                            selectedItems.Add(item);
                        }
                    }
                }
            }

            foreach(var selectedItem in selectedItems)
            {
                deSelectedItems.Remove(selectedItem);
            }
            foreach (var deSellItem in deSelectedItems)
            {
                _selectableContainer.DeSelectItem(deSellItem);
            }

            // After deselecting, the swept list is reset to the container's current selection, so
            // later growth reselects only what survived.
            previoslyDragSelectedItems.Clear();
            previoslyDragSelectedItems.AddRange(_selectableContainer.ISelectedItems);
        }

        private void UpdateDragSelectionRect(Point pt1, Point pt2)
        {
            // Negative coordinates are clamped to 0, and the band is then normalised to a top-left
            // origin with positive size, whichever way the pointer moves, and clipped to the
            // grid's actual size. Example: pt1 (50,40) and pt2 (20,-5) become x 20, width 30, y 0,
            // height 40.
            if (pt1.X < 0) pt1.X = 0;
            if (pt2.X < 0) pt2.X = 0;
            
            if (pt1.Y < 0) pt1.Y = 0;
            if (pt2.Y < 0) pt2.Y = 0;


            double x, y, width, height;
            x = pt2.X < pt1.X ? pt2.X : pt1.X;
            width = Math.Abs(pt1.X - pt2.X);
            if (x + width > _containerGrid.ActualWidth)
                width = _containerGrid.ActualWidth - x;

            y = pt2.Y < pt1.Y ? pt2.Y : pt1.Y;
            if (y < 0) y = 0;
            height = Math.Abs(pt1.Y - pt2.Y);
            if (y + height > _containerGrid.ActualHeight)
                height = _containerGrid.ActualHeight - y;

            // The new geometry is queued on the dispatcher and applied after the current handler
            // returns. ProcessDragSelection, called right after this in the move handler,
            // therefore reads the values queued on the previous move.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Canvas.SetLeft(dragSelectionBorder, x);
                Canvas.SetTop(dragSelectionBorder, y);
                dragSelectionBorder.Width = width;
                dragSelectionBorder.Height = height;

            }));
        }

        private void InitDragSelectionRect(Point pt1, Point pt2)
        {
            this.FireDragSelectionStarted();
            // Seeds the comparison in ProcessDragSelection with the band spanned by the press
            // point and the current point.
            previousArea = new Rect(pt1, pt2);
            UpdateDragSelectionRect(pt1, pt2);
            previoslyDragSelectedItems.Clear();
            // With Shift held, the existing selection is kept and preloaded into the swept list,
            // so DragSelectItems keeps reselecting it. Otherwise the drag starts from an empty
            // selection.
            if (KeysState.IsShiftHold == true)
                previoslyDragSelectedItems.AddRange(_selectableContainer.ISelectedItems);
            else
                _selectableContainer.DeSelectAll();

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                dragSelectionCanvas.Visibility = Visibility.Visible;
            }));
        }

        private void ApplyDragSelectionRect()
        {
            Tracer.TraceWrite("ApplyDragSelectionRect");
            // Releases any capture, whether or not a band was actually started.
            Mouse.Capture(null);

            //Disable the dragging flag and hide the selection rect.
            ResetDragSelectionState();

            FireDragSelectionFinished();
            
        }

        // Disable the dragging flag and hide the selection rect
        private void ResetDragSelectionState()
        {
            Tracer.TraceWrite("ResetDragSelectionState");
            isDraggingSelectionRect = false;
            isDragInited = false;
            previoslyDragSelectedItems.Clear();
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                dragSelectionCanvas.Visibility = Visibility.Hidden;
                // Без продыхох не успевает обновить параметр видимости и не даст обработать onFocusChanged
                _selectionElement.Focus();
                
            }, true);
        }

        /// <summary>
        /// Returns the straight-line distance between the two points.
        /// </summary>
        private double CalculateDistanceBetweenPoints(Point p1, Point p2)
        {
            return Math.Abs((p1 - p2).Length);
        }
    }
}

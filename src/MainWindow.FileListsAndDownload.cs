/*
 * Manages the main window's local-file list, map pins, graph controls, device download and export.
 * RefreshFileLists rebuilds the file rows from the database for the chosen date range and keeps
 * the map pins in step with the rows, while the date-picker handlers mirror the list and map
 * pickers before refreshing. The map helpers work out a longitude/latitude box from the pins and
 * centre the tile canvas on it, or select the pins inside the visible area. A download is a chain:
 * the button handler counts the selection and asks the Download script for a time estimate, then
 * part 2 subscribes to "DownloadFile" messages so that each message advances DoNextFile to the
 * next selected file until the list is done. Export builds a pipe-separated format list and runs
 * the export script once for each checked row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using MapControl;
using Microsoft.Win32;
using MoonSharp.Interpreter;
using MenuItem = System.Windows.Controls.MenuItem;
using Path = System.IO.Path;

namespace zenvaRex
{
    public partial class MainWindow
    {
        /// <summary>
        /// Reconciles _LocalFiles with the database rows for the picked dates by mark and sweep.
        /// Every row is first flagged for deletion, each database row either clears the flag on a
        /// row with the same FileName or adds a new row, and rows still flagged at the end are
        /// removed. Map pins are added and removed together with the rows. Nothing happens while
        /// StartingApp is set.
        /// </summary>
        public void RefreshFileLists()
        {
            if (_LocalFiles.Count > 0){double s = _LocalFiles[0].DateColumnWidth;}
            
            if (!StartingApp)
            {
                // A cleared picker keeps the date last used.
                FileListFromDate = datePickerListFrom.SelectedDate ?? FileListFromDate;
                FileListToDate   = datePickerListTo.SelectedDate ?? FileListToDate;
                
                foreach (TvpLocalFile x in _LocalFiles) { x.RefreshDeleteInd = true; }
                DateTime fromDate = FileListFromDate;
                // One day is added so that the whole of the "to" day falls inside the range: a
                // to-date of the 10th queries up to local midnight starting the 11th.
                // ConvertTimeToUtc then turns both bounds into UTC for the query.
                DateTime toDate   = FileListToDate.AddDays(1);
        
                DateTime fromUTC = TimeZoneInfo.ConvertTimeToUtc(fromDate);
                DateTime toUTC   = TimeZoneInfo.ConvertTimeToUtc(toDate);

                List<ALocalFile> files = TvpModelMaster.Instance.vpDB.GetLocalFiles(fromUTC, toUTC);
                foreach (ALocalFile file in files)
                {
                    {
                        //Check if file from db is in File List collection, if not add it.
                        bool bFileFound = false;
                        foreach (TvpLocalFile y in _LocalFiles)
                        {
                            // Rows are matched by file name only. For a matched row, only the
                            // extras whose ID is non-zero are rewritten, so a row keeps its old
                            // text when the ID is zero.
                            if (y.FileName == file.Filename)
                            {
                                bFileFound = true;
                                y.RefreshDeleteInd = false;

                                if (file.ExtrasID1 != 0) { y.ExtrasDisp1 = TvpModelMaster.Instance.vpDB.GetMessage(file.ExtrasID1, false) + " : " + file.ExtrasVal1; }
                                if (file.ExtrasID2 != 0) { y.ExtrasDisp2 = TvpModelMaster.Instance.vpDB.GetMessage(file.ExtrasID2, false) + " : " + file.ExtrasVal2; }
                                if (file.ExtrasID3 != 0) { y.ExtrasDisp3 = TvpModelMaster.Instance.vpDB.GetMessage(file.ExtrasID3, false) + " : " + file.ExtrasVal3; }
                            }
                        }

                        if (!bFileFound)
                        {
                            TvpLocalFile t = new TvpLocalFile();
                            t.sGraphImgFileName             = "";
                            // sFileDate/sFileTime format Created as stored, while
                            // sLocalFileDate/sLocalFileTime format Created.ToLocalTime(), so the
                            // row carries both forms.
                            t.sFileDate                     = file.Created.ToString("dd/MM/yyyy");
                            t.sFileTime                     = file.Created.ToString("HH:mm:ss");
                            t.Created                       = file.Created;
                            t.sLocalFileDate                = file.Created.ToLocalTime().ToString("dd/MM/yyyy");
                            t.sLocalFileTime                = file.Created.ToLocalTime().ToString("HH:mm:ss");
                            t.sDeviceSerialNo               = file.SerialNo;
                            t.sSiteInfo                     = file.SiteInfo;
                            t.sDisplaySiteInfo              = file.SiteInfo;
                            // sSiteInfo keeps the raw text, and only the display copy is decoded
                            // when the row is marked "Y".
                            if (file.SiteInfoUnicode == "Y") { t.sDisplaySiteInfo = HexStringToUnicode(file.SiteInfo); }
                            t.Latitude                      = file.Latitude.ToString();
                            t.Longitude                     = file.longitude.ToString();
                            t.FileName                      = file.Filename;
                                
                            if (file.ExtrasID1 != 0) { t.ExtrasDisp1 = TvpModelMaster.Instance.vpDB.GetMessage(file.ExtrasID1, false) + " : " + file.ExtrasVal1; } else { t.ExtrasDisp1 = ""; }
                            if (file.ExtrasID2 != 0) { t.ExtrasDisp2 = TvpModelMaster.Instance.vpDB.GetMessage(file.ExtrasID2, false) + " : " + file.ExtrasVal2; } else { t.ExtrasDisp2 = ""; }
                            if (file.ExtrasID3 != 0) { t.ExtrasDisp3 = TvpModelMaster.Instance.vpDB.GetMessage(file.ExtrasID3, false) + " : " + file.ExtrasVal3; } else { t.ExtrasDisp3 = ""; }

                            t.ExtrasID1                     = file.ExtrasID1;
                            t.ExtrasID2                     = file.ExtrasID2;
                            t.ExtrasID3                     = file.ExtrasID3;
                            t.ExtrasVal1                    = file.ExtrasVal1;
                            t.ExtrasVal2                    = file.ExtrasVal2;
                            t.ExtrasVal3                    = file.ExtrasVal3;
                            // isChecked is a string. The checks elsewhere compare it
                            // case-sensitively with "True", so "false" counts as unchecked.
                            t.isChecked                     = "false";
                            t.ImageBlob                     = file.ThumbNail;                            
                            t.DateColumnWidth               = 110;
                            t.DateColumnWidth2              = 80;
                            t.DateColumnWidth3              = 200;
                            t.RefreshDeleteInd              = false;
                                
                             // when adding files, insert in date order
                            int nInsertLocation = 0;
                            bool bNotInserted = true;
                            // Inserts the new row just before the first existing row that is
                            // older, which keeps the list newest first. Example: with rows at
                            // 12:00 and 10:00, a new 11:00 row skips the 12:00 row (index becomes
                            // 1), finds 10:00 older and goes in at index 1.
                            foreach (var x in _LocalFiles)
                            {
                                if (x.Created < t.Created)
                                {
                                    _LocalFiles.Insert(nInsertLocation, t);
                                    MapPinAdd(t);
                                    bNotInserted = false;
                                    // Leaving the loop right after Insert matters, because the
                                    // collection's enumerator throws if the loop continues after
                                    // the collection has changed.
                                    break;
                                }

                                nInsertLocation++;
                            }

                            // Still set when no older entry was found, including when the list
                            // is empty, so the new row goes at the end.
                            if (bNotInserted)
                            {
                                _LocalFiles.Add(t);
                                MapPinAdd(t);
                            }
                        }
                    }
                }

                // remove items from map & dvgrid if they should be no longer shown
                List<TvpLocalFile> deleteList = new List<TvpLocalFile>();
                // Rows to drop are collected first and removed in a second loop, since removing
                // from _LocalFiles while enumerating it would throw.
                foreach (TvpLocalFile x in _LocalFiles)
                    if (x.RefreshDeleteInd) {deleteList.Add(x);}

                foreach (TvpLocalFile x in deleteList)
                {
                    _LocalFiles.Remove(x);
                    MapPinRemove(x);
                }
                
                // CalcSelected runs once after all adds and removes rather than once for each row.
                CalcSelected();
                // this needs to be done AFTER CalcSelected
                LocalFileListView.ItemsSource = null;
                // Setting ItemsSource to null and back makes the view rebind to the list.
                LocalFileListView.ItemsSource = LocalFilesList;
                
            }
        }


        /// <summary>
        /// Passes the hex site-info text to the shared utility that decodes it for display.
        /// </summary>
        private string HexStringToUnicode(string hexString)
        {
            return TvpModelMaster.Instance.vpUtility.ConvertFromUTF16Compressed(hexString);
        }

        /// <summary>
        /// Applies the master checkbox state to every row as "True" or "False".
        /// SettingMasterCheckBox blocks this when the master box changes while set.
        /// bDoingMasterCheckbox is raised for the length of the loop, and CalcSelected runs once at
        /// the end.
        /// </summary>
        private void MasterFileListCheckboxChanged(object sender, RoutedEventArgs e)
        {
            if (!SettingMasterCheckBox)
            {
                bDoingMasterCheckbox = true;
                foreach (TvpLocalFile x in _LocalFiles) {
                   if (ListMasterCheckBox.IsChecked == true) { x.isChecked = "True";} else { x.isChecked = "False"; }   
                }
                bDoingMasterCheckbox = false;
                CalcSelected();
            }
        }

        /// <summary>
        /// The list tab and the map tab each have a from/to picker pair, kept equal by these four
        /// handlers. DateChangeBusy stops the SelectionChanged raised by the mirrored assignment
        /// from running a second refresh.
        /// </summary>
        private void FileListFromDateSelected(object sender, SelectionChangedEventArgs e)
        {
            if (!DateChangeBusy)
            {
                DateChangeBusy = true;
                datePickerMapListFrom.SelectedDate = datePickerListFrom.SelectedDate;
                RefreshFileLists();
                DateChangeBusy = false;
            }
        }

        private void FileListToDateSelected(object sender, SelectionChangedEventArgs e)
        {
            if (!DateChangeBusy)
            {
                DateChangeBusy = true;
                datePickerMapListTo.SelectedDate = datePickerListTo.SelectedDate;
                RefreshFileLists();
                DateChangeBusy = false;
            }
        }

        /// <summary>
        /// RefreshFileLists reads datePickerListFrom/To, so the map handlers copy their value into
        /// the list pickers before refreshing.
        /// </summary>
        private void FileListMapFromDateSelected(object sender, SelectionChangedEventArgs e)
        {
            if (!DateChangeBusy)
            {
                DateChangeBusy = true;
                datePickerListFrom.SelectedDate = datePickerMapListFrom.SelectedDate;
                RefreshFileLists();
                DateChangeBusy = false;
            }
        }
        private void FileListMapToDateSelected(object sender, SelectionChangedEventArgs e)
        {
            if (!DateChangeBusy)
            {
                DateChangeBusy = true;
                datePickerListTo.SelectedDate = datePickerMapListTo.SelectedDate;
                RefreshFileLists();
                DateChangeBusy = false;
            }
        }

        /// <summary>
        /// bDoingNewGraphTab stops the graph code from re-entering this handler while it changes
        /// selections itself.
        /// </summary>
        private void GraphFileChange(object sender, SelectionChangedEventArgs e)
        {
            if (!bDoingNewGraphTab)
            {
                bDoingNewGraphTab = true;
                TvpGraphMain.Instance.ColorGraph();
                bDoingNewGraphTab = false;
            }
        }

        private void GraphAxisChange(object sender, SelectionChangedEventArgs e)
        {
            if (!bDoingNewGraphTab)
            {
                bDoingNewGraphTab = true;
                TvpGraphMain.Instance.DoGenerateGraph();
                bDoingNewGraphTab = false;
            }
        }
     
        /// <summary>
        /// Only the exact string "Time" picks the date-time template. Any other value, including
        /// null, gets the numeric one.
        /// </summary>
        public void SelectGraphDataTemplate(string  ChartType)
        {
            if (ChartType == "Time")
            {
                GraphData.ItemTemplate = (DataTemplate)Resources["ChartDataDateTimeTemplate"];
            }
            else
            {
                GraphData.ItemTemplate = (DataTemplate)Resources["ChartDataDoubleTemplate"];
            }
        }

        /// <summary>
        /// Moves the combo one step back, and stops at the first entry.
        /// </summary>
        private void GraphFilePrev(object sender, RoutedEventArgs e)
        {
            if (GraphComboFileList.Count > 0)
            {
                if (GraphComboFile.SelectedIndex > 0) { GraphComboFile.SelectedIndex--; }
            }
        }

        /// <summary>
        /// Moves the combo one step forward, and stops at the last index (Count - 1).
        /// </summary>
        private void GraphFileNext(object sender, RoutedEventArgs e)
        {
            if (GraphComboFileList.Count > 0)
            {
                if (GraphComboFile.SelectedIndex < (GraphComboFileList.Count - 1)) { GraphComboFile.SelectedIndex++; }
            }
        }
        
        /// <summary>
        /// Flips between single and multiple graph display, updates the button caption from
        /// resources and recolours the graph.
        /// </summary>
        private void GraphDisplayOtherToggled(object sender, RoutedEventArgs e)
        {
            bMultiGraph = !bMultiGraph;
            if (bMultiGraph) { GraphOneOrAll.Content = FindResource("MultipleGph"); } else { GraphOneOrAll.Content = FindResource("SingleGph"); }
            TvpGraphMain.Instance.ColorGraph();
        }
        private void MapZoomAllPins_OnClicked(object sender, RoutedEventArgs e)
        {
            ZoomMapToAllPins();
        }

        /// <summary>
        /// Uses every pin, checked or not, because JustSelectedMarkers is false.
        /// </summary>
        private void ZoomMapToAllPins()
        {
            CalculateMarkerBounds(LocalFilesMap, false, out Point northEast, out Point southWest);
            MapZoomToBounds(northEast, southWest);
        }
        
        /// <summary>
        /// Points hold longitude in X and latitude in Y. The size is the span of the box and the
        /// centre is its midpoint. Example: ne(-3.67352, 50.42784) and sw(-3.69081, 50.42497) give
        /// a span of 0.01729 by 0.00287 and a centre of (-3.682165, 50.426405). Center takes
        /// latitude first. Any exception it throws is swallowed, so the map just keeps its view.
        /// </summary>
        private void MapZoomToBounds(Point northEast, Point southWest)
        {
            Size dataSize = new Size();
            dataSize.Width = northEast.X - southWest.X;
            dataSize.Height = northEast.Y - southWest.Y;

            double middleX = northEast.X - (dataSize.Width / 2);
            double middleY = northEast.Y - (dataSize.Height / 2);

            try
            {
                tileCanvas.Center(middleY, middleX, dataSize);
            }
            catch { };
        }

        /// <summary>
        /// Gives a whole zoom level at which the box fits width by height pixels on a 256-pixel
        /// Mercator tile world. The box's share of the world is worked out per axis, the smaller of
        /// the two zooms is kept, the result is capped at 21, and the cast truncates it.
        /// </summary>
        private static int GetBoundsZoomLevel(Point northEast, Point southWest, double width, double height)
        {
            int TILE_SIZE = 256;
            int zoomMax   = 21;

            double latFraction = (FindRadius(northEast.Y) - FindRadius(southWest.Y)) / Math.PI;

            double lngDiff = northEast.X - southWest.X;
            // A negative longitude span means the box crosses the ±180 meridian, so 360 is added.
            // Example: ne 10 and sw 350 give 20 degrees, a fraction of 20/360.
            double lngFraction = ((lngDiff < 0) ? (lngDiff + 360) : lngDiff) / 360;
            
            // Example: a box spanning 1/360 of the longitudes in 1024 pixels gives
            // log2(1024/256·360) ≈ 10.49.
            double latZoom = Zoom(height, TILE_SIZE, latFraction);
            double lngZoom = Zoom(width, TILE_SIZE, lngFraction);

            return (int) Math.Min(Math.Min(latZoom, lngZoom), zoomMax);
        }
        
        /// <summary>
        /// Turns a latitude in degrees into half its Mercator y: e is the sine, ln((1+e)/(1-e))/2
        /// is the Mercator value, which is clamped to ±π before halving. Latitude 0 gives 0. The
        /// clamp keeps latitudes near the poles finite.
        /// </summary>
        private static double FindRadius(double lat)
        {
           double e = Math.Sin (lat * Math.PI / 180);

             return Math.Max (Math.Min (Math.Log ((1 + e) / (1 - e)) / 2, Math.PI), -Math.PI) / 2;
        }

        /// <summary>
        /// Base-2 logarithm of how many times the map's pixel size exceeds the fraction of the
        /// world's pixel size, done as a natural log divided by ln 2.
        /// </summary>
        private static double Zoom(double mapPx, double worldPx, double fraction) {
    const double LN2 = .693147180559945309417;
    return Math.Log(mapPx / worldPx / fraction) / LN2;
}
        private void CalculateMarkerBounds(ObservableCollection<TvpLocalFile> markers, bool JustSelectedMarkers, out Point ne, out Point sw)
        {
            double nMinLat = Double.MaxValue;
            double nMaxLat = Double.MinValue;
            double nMinLong = Double.MaxValue;
            double nMaxLong = Double.MinValue;

            foreach (TvpLocalFile pin in markers)
            {
                if (pin.isChecked == "True" | !JustSelectedMarkers) {
                      if (Convert.ToDouble(pin.Longitude) != 999) { nMinLong = Math.Min(nMinLong, Convert.ToDouble(pin.Longitude)); }
                      if (Convert.ToDouble(pin.Longitude) != 999) { nMaxLong = Math.Max(nMaxLong, Convert.ToDouble(pin.Longitude)); }
                      if (Convert.ToDouble(pin.Latitude) != 999) { nMinLat = Math.Min(nMinLat, Convert.ToDouble(pin.Latitude)); }
                      if (Convert.ToDouble(pin.Latitude) != 999) { nMaxLat = Math.Max(nMaxLat, Convert.ToDouble(pin.Latitude)); }
                }
            }

            // nMinLat keeps its start value only if no pin gave a usable latitude, and then the
            // fixed box below is returned.
            if (nMinLat == Double.MaxValue)
            {
                // no pins set
                ne = new Point(-3.6735200000, 50.4278400000);
                sw = new Point(-3.6908100000, 50.4249700000);
            }
            else
            {
                ne = new Point(nMaxLong, nMaxLat);
                sw = new Point(nMinLong, nMinLat);
            }
        }

        private void MapZoomSelectedPins_OnClicked(object sender, RoutedEventArgs e)
        {
            CalculateMarkerBounds(LocalFilesMap, true, out Point northEast, out Point southWest);
            MapZoomToBounds(northEast, southWest);
        }

        private void MapZoomSelectAllOnScreen_OnClicked(object sender, RoutedEventArgs e)
        {
            MapScreenSelection("True");
        }

        private void MapZoomDeselectAllOnScreen_OnClicked(object sender, RoutedEventArgs e)
        {
            MapScreenSelection("False");
        }

        /// <summary>
        /// Sets isChecked to sSelect ("True" or "False") on each row whose pin lies in the visible
        /// map area. Rows already holding that value are skipped.
        /// </summary>
        public void MapScreenSelection(string sSelect)
        {
            var viewport = tileCanvas.Viewport;

            Point TopLeft      = viewport.TopLeft; // This is in long/Lat Coords
            Point BottomRight  = viewport.BottomRight; // This is in long/Lat Coords
          
            double left       = TopLeft.X;
            double right      = BottomRight.X;
            double top        = BottomRight.Y;
            // top comes from BottomRight.Y and bottom from TopLeft.Y, so the test below passes
            // only when BottomRight.Y is greater than TopLeft.Y. Pins exactly on an edge stay out
            // because every comparison is strict.
            double bottom       = TopLeft.Y;

            foreach (TvpLocalFile x in _LocalFiles)
            {
                if (x.isChecked != sSelect)
                {
                   // Latitude is tested against top/bottom and longitude against
                   // left/right.
                   double lat = Convert.ToDouble(x.Latitude);
                   double lon = Convert.ToDouble(x.Longitude);
                    
                    // Example: with left -4, right -3, bottom 50 and top 51, a pin at latitude
                    // 50.5, longitude -3.6 is changed.
                    if (lat < top && lat > bottom && lon > left && lon < right)
                    {
                        x.isChecked = sSelect;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds LocalFilesList without the rows still flagged RefreshDeleteInd. The kept rows
        /// are copied out first, because the list is cleared before they are added back in their
        /// original order.
        /// </summary>
        internal void LocalFilesRefresh()
        {
            ObservableCollection<MapMarker> sortedMarkers = new ObservableCollection<MapMarker>();

            foreach (TvpLocalFile pin in LocalFilesList)
            {
                if (!pin.RefreshDeleteInd)
                {
                    sortedMarkers.Add(pin);
                }
            }

            LocalFilesList.Clear();
            foreach (TvpLocalFile pin in sortedMarkers)
            {
                LocalFilesList.Add(pin);
            }
        }

        private void GraphCopy_Click(object sender, RoutedEventArgs e)
        {
            // Captures the chart at its current pixel size and 96 DPI.
            RenderTargetBitmap bmpScreenCapture = new RenderTargetBitmap((int)MainChartArea.ActualWidth, (int)MainChartArea.ActualHeight, 96, 96, PixelFormats.Pbgra32);

            Rectangle backgroundTransparency = new Rectangle { Width = bmpScreenCapture.Width, Height = bmpScreenCapture.Height, Fill = Brushes.White };
            backgroundTransparency.Measure(new Size(bmpScreenCapture.Width, bmpScreenCapture.Height));
            backgroundTransparency.Arrange(new Rect(0, 0, bmpScreenCapture.Width, bmpScreenCapture.Height));
            // The white rectangle is rendered first so that transparent parts of the chart come
            // out white in the copied image.
            bmpScreenCapture.Render(backgroundTransparency);
            bmpScreenCapture.Render(MainChartArea);

            System.Windows.Clipboard.SetImage(bmpScreenCapture);
            
            // The confirmation panel shows unless the ini value HideCopiedMsgBox is exactly "yes".
            if (TvpModelMaster.Instance.vpDB.GetValueFromIniFile("HideCopiedMsgBox") != "yes") { ClipboardDoneConfirmation.Visibility = Visibility.Visible; }
        }

        /// <summary>
        /// Points the script helper at the Download script and at DownloadFilterPanel, and clears
        /// that panel and the button grid. SetupFilterScreen then runs, starting from empty
        /// containers. The panel is assigned to the helper before Children.Clear, which goes
        /// through the helper's reference.
        /// </summary>
        public void DoDownloadFilterPage()
        {
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile = "Download";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.componentStackLayout = DownloadFilterPanel;
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.componentStackLayout.Children.Clear();
            DownloadButtonGrid.Children.Clear();
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc = "SetupFilterScreen";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc = "SetupFilterScreen";
            TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("Download", "SetupFilterScreen");
        }
        
        /// <summary>
        /// Selects or clears every downloadable file, and sets the total and selected counts to
        /// match: both equal Count when checking, and the selected count is 0 when unchecking.
        /// </summary>
        private void DownloadMainCheckboxChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
        
            if (checkBox.IsChecked == true)
            {
                foreach (TvpDownloadFile x in DownloadableFilesList) { x.selected = true; }
               
                TvpModelMaster.Instance.DownloadFileCount    = DownloadableFilesList.Count();
                TvpModelMaster.Instance.DownloadFileSelected = DownloadableFilesList.Count();
                UpdateDownloadCounts();
            }
            else
            {
                foreach (TvpDownloadFile x in DownloadableFilesList) { x.selected = false; }

                TvpModelMaster.Instance.DownloadFileCount = DownloadableFilesList.Count();
                TvpModelMaster.Instance.DownloadFileSelected = 0;
                UpdateDownloadCounts();
            }
        }

        internal void CloseSettingsForm()
        {
            settingsScreen.Close();
        }
        
        /// <summary>
        /// Row checkboxes adjust the selected count by one per toggle instead of recounting, so the
        /// count stays right only if each toggle raises this event exactly once.
        /// </summary>
        private void DownloadMainListCheckboxChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;

            if (checkBox.IsChecked == true)
            {
                TvpModelMaster.Instance.DownloadFileSelected++;
            }
            else
            {
                TvpModelMaster.Instance.DownloadFileSelected--;
            }
            UpdateDownloadCounts();
        }

        /// <summary>
        /// Checks that files exist and that at least one is selected, and passes the file count,
        /// total bytes and download type (2 when enhanced is toggled, else 1) to the Download
        /// script's calcdownloadtime. If the script sets downloadDoWarning to "Yes", a confirmation
        /// shows instead of starting the download.
        /// </summary>
        private void btnDoDownloadClicked(object sender, RoutedEventArgs e)
        {
            // Registers the progress callback with the serial layer before any transfer begins.
            TvpModelMaster.Instance.vpSerial.theProgressBarUpdate = UpdateDownloadProgressBars;

            downloadFileCount = 0;
            downloadFileProgress = 0;

            int downloadNumBytes = 0;
            if (DownloadableFilesList.Count <= 0)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3002"));
                return;
            }
            

            foreach (TvpDownloadFile x in DownloadableFilesList)
                if (x.selected)
                {
                    downloadFileCount++;
                    downloadNumBytes = downloadNumBytes + x.nFileSize;
                }
            if (downloadFileCount <= 0)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3003"));
                return;
            }


            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.downloadNumFiles = downloadFileCount;
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.downloadNumBytes = downloadNumBytes;
            if (ToggleEnhancedDownload.IsChecked == true) { TvpModelMaster.Instance.vpScriptEngine.scriptHelper.downloadtype = 2; } else { TvpModelMaster.Instance.vpScriptEngine.scriptHelper.downloadtype = 1; }
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile = "Download";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc = "calcdownloadtime";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc = "calcdownloadtime";
            TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("Download", "calcdownloadtime");
            if (TvpModelMaster.Instance.vpScriptEngine.scriptHelper.downloadDoWarning == "Yes")
            {
                // Whole minutes rounded down plus one: 150 seconds shows 3, and 59 seconds shows
                // 1.
                int nTime = (int)(TvpModelMaster.Instance.vpScriptEngine.scriptHelper.downloadsecs / 60) + 1;
                DownloadTimeLabel.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-123") + " " + nTime.ToString() + " " + TvpModelMaster.Instance.vpUtility.getMsg("M-124") + "\r\n" + "\r\n" + TvpModelMaster.Instance.vpUtility.getMsg("M-125");
                DownloadTimeYes.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-91");
                DownloadTimeNo.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-92");
                DownloadConfirmation.Visibility = Visibility.Visible;
            }
            else
            {
                btnDoDownloadClickedPart2();
            }
        }

        /// <summary>
        /// Starts the transfer. It is called straight from the button handler or from the Yes
        /// button of the time warning. The byte total is read back from the script helper, so both
        /// paths use the value stored there before the estimate ran.
        /// </summary>
        public void btnDoDownloadClickedPart2()
        {
            int downloadNumBytes = TvpModelMaster.Instance.vpScriptEngine.scriptHelper.downloadNumBytes;

            TotalProgressBar.Minimum = 0;
            TotalProgressBar.Maximum = downloadNumBytes;
            TotalProgressBar.Value = 0;
            downloadFileProgress = 0;
            FileDownloadProg.Content = downloadFileProgress.ToString() + "/" + downloadFileCount.ToString();
            AFileDownloadProg.Content = "0/0";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.SetLastInstrumentPath("");
            DownloadIndOn("Downloading");

            // While this subscription lives, each "DownloadFile" message runs DoNextFile, which is
            // how one file's completion moves on to the next.
            TvpMessageCenter.Instance.Subscribe("MainWindow", "DownloadFile", (x) => { DoNextFile();});
            DownloadableFileListIndex = 0;
            DoNextFile();
        }

        /// <summary>
        /// Handles one entry per call. The index is advanced before the script runs, so the next
        /// call takes the next entry, and the script helper is given index-1, the row now being
        /// fetched. An unselected entry posts a "DownloadFile" message, which comes back here
        /// through the subscription and skips on. Once the index reaches Count, the subscription is
        /// removed, the indicator turned off and the counts refreshed.
        /// </summary>
        public void DoNextFile()
        {
            if (DownloadableFilesList.Count  > DownloadableFileListIndex)
            {
                TvpDownloadFile thisDownload = DownloadableFilesList[DownloadableFileListIndex];
                String downloadfolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);   // this gets the current users My Documents location
                DownloadableFileListIndex++;
            
                if (thisDownload.selected)
                {
                    downloadFileProgress++;
                    FileDownloadProg.Content = downloadFileProgress.ToString() + "/" + downloadFileCount.ToString();
                    FileProgressBar.Value = 0;
                    // The per-file bar is sized to this file's byte count, while the total bar was
                    // sized to the sum of all selected files.
                    FileProgressBar.Maximum = thisDownload.nFileSize;
                    FileProgressBar.Minimum = 0;

                    TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile = "Download";
                    TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc       = "DownloadAFile";
                    TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc    = "DownloadAFile";
                    TvpModelMaster.Instance.vpScriptEngine.scriptHelper.nextstep   = "10";

                    TvpModelMaster.Instance.vpScriptEngine.scriptHelper.DownloadableFileIndex = DownloadableFileListIndex-1;

                    // Passes the file's folder, name and size to the script's DownloadAFile,
                    // starting at step "10".
                    TvpModelMaster.Instance.vpScriptEngine.RunFunctionSSN_None("Download", "DownloadAFile", thisDownload.folder, thisDownload.fileName, thisDownload.nFileSize);
                }
                else
                {
                    TvpMessageCenter.Instance.Send("DownloadFile", "GetNextSelected");                    
                }
            }
            else
            {
                TvpMessageCenter.Instance.Unsubscribe("MainWindow", "DownloadFile");      
                DownloadIndOff(true);
                UpdateDownloadCounts();
            }
        }

        /// <summary>
        /// Counts the selected files into downloadFileCount and shows the delete confirmation with
        /// that number. The same field feeds the download progress text.
        /// </summary>
        private void btnDoDeleteFileClicked(object sender, RoutedEventArgs e)
        {
            downloadFileCount = 0;
            foreach (TvpDownloadFile x in DownloadableFilesList)
                if (x.selected)
                {
                    downloadFileCount++;
                }
            DeleteLabelTextBlock.Text    = TvpModelMaster.Instance.vpUtility.getMsg("M-121") + " " + downloadFileCount.ToString() + " " + TvpModelMaster.Instance.vpUtility.getMsg("M-122");
            DeleteYes.Content            = TvpModelMaster.Instance.vpUtility.getMsg("M-91");
            DeleteNo.Content             = TvpModelMaster.Instance.vpUtility.getMsg("M-92");
            DeleteConfirmation.Visibility= Visibility.Visible;
        }
        
        /// <summary>
        /// Clears the selection text of the entry at nInd.
        /// </summary>
        public void ClearThisFilesDownloadSelected(int nInd)
        {
            DownloadableFilesList[nInd].isSelected = "False";
        }

        private void DownloadableFileListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clicking the row that is already selected does not change SelectedIndex, so it
            // raises no event and does not toggle again.
            int ind = ((ListView) sender).SelectedIndex;
            // SelectedIndex is -1 when the selection is cleared or the list refilled.
            if (ind > -1) DownloadableFilesList[ind].InvertSelected();   // sets the isSelected to the opposite of whatever it is currently, but done through a function that allows the data to be recognised as updated / changed.
        }

        /// <summary>
        /// Adds the same byte delta to both bars. Example: 500 bytes into a 1000-byte file shows
        /// "500/1002".
        /// </summary>
        public void UpdateDownloadProgressBars(int valueToAdd)
        {
            FileProgressBar.Value = FileProgressBar.Value + valueToAdd;
            TotalProgressBar.Value = TotalProgressBar.Value + valueToAdd;
            
            AFileDownloadProg.Content = FileProgressBar.Value.ToString() + "/" + ( FileProgressBar.Maximum+2).ToString();      //  the +2 is to hide that the check bytes are also transferred at the end of the file transfer.
        }

        private void DownloadTimeYesClicked(object sender, RoutedEventArgs e)
        {
            DownloadConfirmation.Visibility = Visibility.Collapsed;
            btnDoDownloadClickedPart2();
        }

        /// <summary>
        /// Closes the warning only. Nothing has been started, so no state needs undoing.
        /// </summary>
        private void DownloadTimeNoClicked(object sender, RoutedEventArgs e)
        {
            DownloadConfirmation.Visibility = Visibility.Collapsed;
        }

        private void RunModeBtnClicked(object sender, RoutedEventArgs e)
        {
            RunMode();
        }

        /// <summary>
        /// Builds a pipe-terminated list of format codes from the ticked boxes: VP and CSV ticked
        /// give "vp2|cs2|". Validation runs in order: at least one format or the UDP option, then a
        /// non-empty, numeric thinning tolerance from 0.01 to 2 inclusive. Preferences are saved
        /// only once all checks pass. The export script then runs once per checked row with the
        /// format list, the file name and "F".
        /// </summary>
        private void DoTheRealExport(object sender, RoutedEventArgs e)
        {
            string exportitems = "";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.ExportFileList.Clear();

            if (checkBoxVP.IsChecked == true)                { exportitems = exportitems + "vp2|"; }
            if (checkBoxAML.IsChecked == true)               { exportitems = exportitems + "csv|"; }
            if (checkBoxCARIS.IsChecked == true)             { exportitems = exportitems + "car|"; }
            if (checkBoxELAC.IsChecked == true)              { exportitems = exportitems + "sva|"; }
            if (checkBoxHypack.IsChecked == true)            { exportitems = exportitems + "vel|"; }
            if (checkBoxKongsberg.IsChecked == true)         { exportitems = exportitems + "asvp|"; }
            if (checkBoxResonSimplifiedProfile.IsChecked == true) { exportitems = exportitems + "svp|"; }
            if (checkBoxResonVelocityProfile.IsChecked == true) { exportitems = exportitems + "log|"; }
            if (checkBoxSonardynePRO.IsChecked == true)      { exportitems = exportitems + "pro|"; }
            if (checkBoxSonardyneSPI.IsChecked == true)      { exportitems = exportitems + "ssp|"; }
            if (checkBoxCSV.IsChecked == true)               { exportitems = exportitems + "cs2|"; }


            if (exportitems == "") { if (checkBoxUDPKongsberg.IsChecked == false) { TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-86"); return; } }  // need at least one export format selected
            
            // sound velocity profile thinning tolerance
            if (ThinningTolerance.Text.Length < 1) { TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3141"); return;}
            bool bIsNumeric = TvpModelMaster.Instance.vpUtility.IsNumeric(ThinningTolerance.Text);
            if (!bIsNumeric) { TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3141"); return; }
            var thinningValue = Convert.ToDouble(ThinningTolerance.Text);
            if ( (thinningValue < 0.01 || thinningValue > 2)) { TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3142"); return; }
            SaveExportPreferences();

            bool DidAnExport = false;

            if (exportitems != "")
            {
                int nFilesDone = 0;
                foreach (TvpLocalFile x in _LocalFiles)
                {
                    if (x.isChecked == "True")
                    {
                        nFilesDone++;
                        TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile   = "999Export";
                        TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc         = "ExportFile";
                        TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc      = "ExportFile";
                        TvpModelMaster.Instance.vpScriptEngine.scriptHelper.nextstep     = "10";
                        TvpModelMaster.Instance.vpScriptEngine.scriptHelper.ExportFolder = txtExportFolder.Text;
                        TvpModelMaster.Instance.vpScriptEngine.RunFunctionSSS_None("999Export", "ExportFile", exportitems, x.FileName, "F");
                    }
                }
                // M-87 is raised when formats were chosen but no row is checked.
                if (nFilesDone == 0) { TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-87"); } else { DidAnExport = true; }
            }

            // The UDP export runs separately from the file formats and needs an extension file
            // path that exists on disk. A blank path gives M-3120 and a missing file gives M-3121.
            if (checkBoxUDPKongsberg.IsChecked == true)
            {
                if (txtExtensionFile.Text.Trim() == "") { TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3120"); }
                else
                {
                    if (System.IO.File.Exists(txtExtensionFile.Text))
                    {
                        PerformKongsbergUDPExport();
                        DidAnExport = true;
                    }
                    else { TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3121"); }
                }
            }


            // The completion message shows if either the file export or the UDP export ran.
            if (DidAnExport) { TvpModelMaster.Instance.vpUtility.DoInfoMessage("M-65"); } 
        }


        /// <summary>
        /// Sends each checked row to the UDP export by its file name, in list order.
        /// </summary>
        private void PerformKongsbergUDPExport()
        {
            foreach (TvpLocalFile x in _LocalFiles)
            {
                if (x.isChecked == "True")
                {
                    ExportUDPKonsbergByName(x.FileName);
                }
            }
        }
    }
}

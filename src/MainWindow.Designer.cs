namespace zenvaRex
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    using System.Windows.Shapes;
    using MapControl;
    using ScottPlot;
    using ScottPlot.Renderable;
    using ScottPlot.WPF;
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        #pragma warning disable 1591
        
        /// <summary>
        /// Connect method for IComponentConnector interface.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainFormClosing);
            this.SourceInitialized += new System.EventHandler(this.DoFormLocation);
            return;
            case 2:
            this.LayoutRoot = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.StartupCustomerMessage = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.InfoHeader = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 5:
            this.CustomerMsg = ((System.Windows.Controls.TextBox)(target));
            return;
            case 6:
            this.CMNoMore = ((System.Windows.Controls.Button)(target));

            this.CMNoMore.Click += new System.Windows.RoutedEventHandler(this.CMNoMoreClicked);
            return;
            case 7:
            this.CMClose = ((System.Windows.Controls.Button)(target));

            this.CMClose.Click += new System.Windows.RoutedEventHandler(this.CMOKClicked);
            return;
            case 8:
            this.LanguageSelection = ((System.Windows.Controls.Grid)(target));
            return;
            case 9:
            this.lvCountries = ((System.Windows.Controls.ListView)(target));

            this.lvCountries.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.InitialLanguageClicked);
            return;
            case 10:
            this.UrgentFirmwareNotice = ((System.Windows.Controls.Grid)(target));
            return;
            case 11:
            this.UrgentFirmwareTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 12:
            this.UFWClose = ((System.Windows.Controls.Button)(target));

            this.UFWClose.Click += new System.Windows.RoutedEventHandler(this.UFWOKClicked);
            return;
            case 13:
            this.BusyIndicator = ((zzShared.BusyIndicator.BusyIndicatorView)(target));
            return;
            case 14:
            this.DownloadProgress = ((System.Windows.Controls.Grid)(target));
            return;
            case 15:
            this.TotalProgressBar = ((XamlRadialProgressBar.RadialProgressBar)(target));
            return;
            case 16:
            this.FileProgressBar = ((XamlRadialProgressBar.RadialProgressBar)(target));
            return;
            case 17:
            this.FileDownloadProg = ((System.Windows.Controls.Label)(target));
            return;
            case 18:
            this.AFileDownloadProg = ((System.Windows.Controls.Label)(target));
            return;
            case 19:
            this.CancelDownload = ((System.Windows.Controls.Button)(target));

            this.CancelDownload.Click += new System.Windows.RoutedEventHandler(this.StopButtonClicked);
            return;
            case 20:
            this.NewVersionAlert = ((System.Windows.Controls.Grid)(target));
            return;
            case 21:
            this.NewVersLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 22:
            this.NewVersYes = ((System.Windows.Controls.Button)(target));

            this.NewVersYes.Click += new System.Windows.RoutedEventHandler(this.DownloadNVYesClicked);
            return;
            case 23:
            this.NewVersNo = ((System.Windows.Controls.Button)(target));

            this.NewVersNo.Click += new System.Windows.RoutedEventHandler(this.DownloadNVNoClicked);
            return;
            case 24:
            this.NewVersLabel3 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 25:
            this.DeleteConfirmation = ((System.Windows.Controls.Grid)(target));
            return;
            case 26:
            this.DeleteLabelTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 27:
            this.DeleteYes = ((System.Windows.Controls.Button)(target));

            this.DeleteYes.Click += new System.Windows.RoutedEventHandler(this.DeleteYesClicked);
            return;
            case 28:
            this.DeleteNo = ((System.Windows.Controls.Button)(target));

            this.DeleteNo.Click += new System.Windows.RoutedEventHandler(this.DeleteNoClicked);
            return;
            case 29:
            this.ClearSDCardConfirmation = ((System.Windows.Controls.Grid)(target));
            return;
            case 30:
            this.ClearSDCardConfirmationLabelTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 31:
            this.ClearSDCardConfirmationYes = ((System.Windows.Controls.Button)(target));

            this.ClearSDCardConfirmationYes.Click += new System.Windows.RoutedEventHandler(this.ClearSDCardYesClicked);
            return;
            case 32:
            this.ClearSDCardConfirmationNo = ((System.Windows.Controls.Button)(target));

            this.ClearSDCardConfirmationNo.Click += new System.Windows.RoutedEventHandler(this.ClearSDCardNoClicked);
            return;
            case 33:
            this.DeleteLocalConfirmation = ((System.Windows.Controls.Grid)(target));
            return;
            case 34:
            this.DeleteLocalLabelTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 35:
            this.DeleteLocalYes = ((System.Windows.Controls.Button)(target));

            this.DeleteLocalYes.Click += new System.Windows.RoutedEventHandler(this.DeleteLocalYesClicked);
            return;
            case 36:
            this.DeleteLocalNo = ((System.Windows.Controls.Button)(target));

            this.DeleteLocalNo.Click += new System.Windows.RoutedEventHandler(this.DeleteLocalNoClicked);
            return;
            case 37:
            this.DownloadConfirmation = ((System.Windows.Controls.Grid)(target));
            return;
            case 38:
            this.DownloadTimeLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 39:
            this.DownloadTimeYes = ((System.Windows.Controls.Button)(target));

            this.DownloadTimeYes.Click += new System.Windows.RoutedEventHandler(this.DownloadTimeYesClicked);
            return;
            case 40:
            this.DownloadTimeNo = ((System.Windows.Controls.Button)(target));

            this.DownloadTimeNo.Click += new System.Windows.RoutedEventHandler(this.DownloadTimeNoClicked);
            return;
            case 41:
            this.ClipboardDoneConfirmation = ((System.Windows.Controls.Grid)(target));
            return;
            case 42:
            this.CopiedToClipboard = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 43:
            this.CopiedToClipBoardOK = ((System.Windows.Controls.Button)(target));

            this.CopiedToClipBoardOK.Click += new System.Windows.RoutedEventHandler(this.CopiedToClipboardOKClicked);
            return;
            case 44:
            this.CopiedToClipboardDontShow = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 45:
            this.AboutBox = ((System.Windows.Controls.Grid)(target));
            return;
            case 46:
            this.AppVers1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 47:
            this.AboutClose = ((System.Windows.Controls.Button)(target));

            this.AboutClose.Click += new System.Windows.RoutedEventHandler(this.AboutCloseClicked);
            return;
            case 48:
            this.TabBtns = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 49:
            this.btnList = ((System.Windows.Controls.Button)(target));

            this.btnList.Click += new System.Windows.RoutedEventHandler(this.ListBtnClicked);
            return;
            case 50:
            this.btnMap = ((System.Windows.Controls.Button)(target));

            this.btnMap.Click += new System.Windows.RoutedEventHandler(this.MapBtnClicked);
            return;
            case 51:
            this.btnGraph = ((System.Windows.Controls.Button)(target));

            this.btnGraph.Click += new System.Windows.RoutedEventHandler(this.ChartBtnClicked);
            return;
            case 52:
            this.btnExport = ((System.Windows.Controls.Button)(target));

            this.btnExport.Click += new System.Windows.RoutedEventHandler(this.ExportBtnClicked);
            return;
            case 53:
            this.btnImport = ((System.Windows.Controls.Button)(target));

            this.btnImport.Click += new System.Windows.RoutedEventHandler(this.ImportBtnClicked);
            return;
            case 54:
            this.btnBin = ((System.Windows.Controls.Button)(target));

            this.btnBin.Click += new System.Windows.RoutedEventHandler(this.DeleteBtnClicked);
            return;
            case 55:
            this.btnDownload = ((System.Windows.Controls.Button)(target));

            this.btnDownload.Click += new System.Windows.RoutedEventHandler(this.DownloadBtnClicked);
            return;
            case 56:
            this.btnHelp = ((System.Windows.Controls.Button)(target));

            this.btnHelp.Click += new System.Windows.RoutedEventHandler(this.HelpBtnClicked);
            return;
            case 57:
            this.debug1 = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 58:
            this.debug2 = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 59:
            this.debug3 = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 60:
            this.Debug1 = ((System.Windows.Controls.Button)(target));

            this.Debug1.Click += new System.Windows.RoutedEventHandler(this.DoDebug1);
            return;
            case 61:
            this.Debug2 = ((System.Windows.Controls.Button)(target));

            this.Debug2.Click += new System.Windows.RoutedEventHandler(this.DoDebug2);
            return;
            case 62:
            this.TopPanelButtonRow = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 63:
            this.ExpandContractBtn = ((System.Windows.Controls.Button)(target));

            this.ExpandContractBtn.Click += new System.Windows.RoutedEventHandler(this.OnExpandClickedP);
            return;
            case 64:
            this.btnConnect = ((System.Windows.Controls.Button)(target));

            this.btnConnect.Click += new System.Windows.RoutedEventHandler(this.btnConnect_Click);
            return;
            case 65:
            this.btnRun = ((System.Windows.Controls.Button)(target));

            this.btnRun.Click += new System.Windows.RoutedEventHandler(this.RunModeBtnClicked);
            return;
            case 66:
            this.btnRobot = ((System.Windows.Controls.Button)(target));

            this.btnRobot.Click += new System.Windows.RoutedEventHandler(this.btnRobotClicked);
            return;
            case 67:
            this.btnRobotIcon = ((System.Windows.Controls.Image)(target));
            return;
            case 68:
            this.btnSettings = ((System.Windows.Controls.Button)(target));

            this.btnSettings.Click += new System.Windows.RoutedEventHandler(this.btnSettings_Click);
            return;
            case 69:
            this.btnBTLPM = ((System.Windows.Controls.Button)(target));

            this.btnBTLPM.Click += new System.Windows.RoutedEventHandler(this.btnBTLPSM_Click);
            return;
            case 70:
            this.btnThumbnail = ((System.Windows.Controls.Button)(target));

            this.btnThumbnail.Click += new System.Windows.RoutedEventHandler(this.btnThumbnail_Click);
            return;
            case 71:
            this.TopPanelInfoRow = ((System.Windows.Controls.Grid)(target));
            return;
            case 72:
            this.GC1 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 73:
            this.TPAuto = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 74:
            this.GR0 = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 75:
            this.GR1 = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 76:
            this.InstImage = ((System.Windows.Controls.Image)(target));
            return;
            case 77:
            this.ExternalGPSStats = ((System.Windows.Controls.Grid)(target));
            return;
            case 78:
            this.ExternalGPSPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 79:
            this.EGPSLbl0 = ((System.Windows.Controls.Label)(target));
            return;
            case 80:
            this.EGPSLbl1 = ((System.Windows.Controls.Label)(target));
            return;
            case 81:
            this.EGPSLbl2 = ((System.Windows.Controls.Label)(target));
            return;
            case 82:
            this.EGPSLastReceived = ((System.Windows.Controls.Label)(target));
            return;
            case 83:
            this.EGPSLbl3 = ((System.Windows.Controls.Label)(target));
            return;
            case 84:
            this.EGPSLastLat = ((System.Windows.Controls.Label)(target));
            return;
            case 85:
            this.EGPSLbl4 = ((System.Windows.Controls.Label)(target));
            return;
            case 86:
            this.EGPSLastLon = ((System.Windows.Controls.Label)(target));
            return;
            case 87:
            this.GPSInstOK = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 88:
            this.UpdateGPSFromExternal = ((System.Windows.Controls.Button)(target));

            this.UpdateGPSFromExternal.Click += new System.Windows.RoutedEventHandler(this.UpdateGPSFromExternal_Click);
            return;
            case 89:
            this.EGPSLbl5 = ((System.Windows.Controls.Label)(target));
            return;
            case 90:
            this.EGPSInstUpdated = ((System.Windows.Controls.Label)(target));
            return;
            case 91:
            this.GPSInstNo = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 92:
            this.EGPSLbl6 = ((System.Windows.Controls.Label)(target));
            return;
            case 93:
            this.GPSInstNone = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 94:
            this.EGPSLbl7 = ((System.Windows.Controls.Label)(target));
            return;
            case 95:
            this.InterruptedPanel = ((System.Windows.Controls.Border)(target));
            return;
            case 96:
            this.InterruptedText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 97:
            this.TopPanelListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 98:
            this.UrgentFirmwareNotice2 = ((System.Windows.Controls.Border)(target));
            return;
            case 99:
            this.UrgentFirmwareTextBlock2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 100:
            this.MainTabView = ((System.Windows.Controls.TabControl)(target));
            return;
            case 101:
            this.ListTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 102:
            this.ListMasterCheckBox = ((System.Windows.Controls.CheckBox)(target));

            this.ListMasterCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.MasterFileListCheckboxChanged);

            this.ListMasterCheckBox.Checked += new System.Windows.RoutedEventHandler(this.MasterFileListCheckboxChanged);
            return;
            case 103:
            this.ListMasterCheckboxLabelFull = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 104:
            this.ListMasterCheckboxLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 105:
            this.ListMasterCheckboxWords = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 106:
            this.ListMasterDirText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 107:
            this.ListMasterDirRBAsc = ((System.Windows.Controls.RadioButton)(target));

            this.ListMasterDirRBAsc.Checked += new System.Windows.RoutedEventHandler(this.SortAsc);
            return;
            case 108:
            this.ListMasterDirRBDesc = ((System.Windows.Controls.RadioButton)(target));

            this.ListMasterDirRBDesc.Checked += new System.Windows.RoutedEventHandler(this.SortDesc);
            return;
            case 109:
            this.LocalFileListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 110:
            this.MainListFilesFrom = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 111:
            this.datePickerListFrom = ((System.Windows.Controls.DatePicker)(target));

            this.datePickerListFrom.SelectedDateChanged += new System.EventHandler<System.Windows.Controls.SelectionChangedEventArgs>(this.FileListFromDateSelected);
            return;
            case 112:
            this.MainListFilesTo = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 113:
            this.datePickerListTo = ((System.Windows.Controls.DatePicker)(target));

            this.datePickerListTo.SelectedDateChanged += new System.EventHandler<System.Windows.Controls.SelectionChangedEventArgs>(this.FileListToDateSelected);
            return;
            case 114:
            this.MapTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 115:
            this.sfMap = ((System.Windows.Controls.Grid)(target));
            return;
            case 116:
            this.tileCanvas = ((MapControl.MapCanvas)(target));
            return;
            case 117:
            this.searchMarker = ((System.Windows.Controls.Grid)(target));
            return;
            case 118:
            this.zoomGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 119:

                ((System.Windows.Media.Animation.Storyboard)(target)).Completed += new System.EventHandler(this.OnZoomStoryboardCompleted);
            return;
            case 120:

                ((System.Windows.Media.Animation.Storyboard)(target)).Completed += new System.EventHandler(this.OnZoomStoryboardCompleted);
            return;
            case 121:
            this.zoomImage = ((System.Windows.Controls.Image)(target));
            return;
            case 122:
            this.zoomRectangle = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 123:

                ((System.Windows.Documents.Hyperlink)(target)).RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(this.OnHyperlinkRequestNavigate);
            return;
            case 124:

                ((System.Windows.Documents.Hyperlink)(target)).RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(this.OnHyperlinkRequestNavigate);
            return;
            case 125:
            this.errorBar = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 126:
            this.progress = ((System.Windows.Controls.ProgressBar)(target));
            return;
            case 127:
            this.label = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 128:
            this.MapPinCount = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 129:
            this.MainMapListFilesFrom = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 130:
            this.datePickerMapListFrom = ((System.Windows.Controls.DatePicker)(target));

            this.datePickerMapListFrom.SelectedDateChanged += new System.EventHandler<System.Windows.Controls.SelectionChangedEventArgs>(this.FileListMapFromDateSelected);
            return;
            case 131:
            this.MainMapListFilesTo = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 132:
            this.datePickerMapListTo = ((System.Windows.Controls.DatePicker)(target));

            this.datePickerMapListTo.SelectedDateChanged += new System.EventHandler<System.Windows.Controls.SelectionChangedEventArgs>(this.FileListMapToDateSelected);
            return;
            case 133:
            this.MapZoomIn = ((System.Windows.Controls.Button)(target));

            this.MapZoomIn.Click += new System.Windows.RoutedEventHandler(this.MapZoomIn_OnClicked);
            return;
            case 134:
            this.MapZoomOut = ((System.Windows.Controls.Button)(target));

            this.MapZoomOut.Click += new System.Windows.RoutedEventHandler(this.MapZoomOut_OnClicked);
            return;
            case 135:
            this.MapSelectVisible = ((System.Windows.Controls.Button)(target));

            this.MapSelectVisible.Click += new System.Windows.RoutedEventHandler(this.MapZoomSelectAllOnScreen_OnClicked);
            return;
            case 136:
            this.MapDeselectVisible = ((System.Windows.Controls.Button)(target));

            this.MapDeselectVisible.Click += new System.Windows.RoutedEventHandler(this.MapZoomDeselectAllOnScreen_OnClicked);
            return;
            case 137:
            this.MapZoomAllPins = ((System.Windows.Controls.Button)(target));

            this.MapZoomAllPins.Click += new System.Windows.RoutedEventHandler(this.MapZoomAllPins_OnClicked);
            return;
            case 138:
            this.MapZoomSelected = ((System.Windows.Controls.Button)(target));

            this.MapZoomSelected.Click += new System.Windows.RoutedEventHandler(this.MapZoomSelectedPins_OnClicked);
            return;
            case 139:
            this.ChartTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 140:
            this.MainChartArea = ((System.Windows.Controls.Grid)(target));
            return;
            case 141:
            this.GraphChartColDef = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 142:
            this.GraphDataColDef = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 143:
            this.GraphVPDColDef = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 144:
            this.GraphMainArea = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 145:
            this.GraphInfoArea = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 146:
            this.pTheChart = ((ScottPlot.WpfPlot)(target));
            return;
            case 147:
            this.GraphData = ((System.Windows.Controls.ListView)(target));
            return;
            case 148:
            this.GraphVPD = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 149:
            this.VPDFileViewer = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 150:
            this.GraphInfo = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 151:
            this.GraphStatsList = ((System.Windows.Controls.ListView)(target));
            return;
            case 152:
            this.GraphPrev = ((System.Windows.Controls.Button)(target));
            
            this.GraphPrev.Click += new System.Windows.RoutedEventHandler(this.GraphFilePrev);
            return;
            case 153:
            this.GraphComboFile = ((System.Windows.Controls.ComboBox)(target));
            
            this.GraphComboFile.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.GraphFileChange);
            return;
            case 154:
            this.GraphNext = ((System.Windows.Controls.Button)(target));
            
            this.GraphNext.Click += new System.Windows.RoutedEventHandler(this.GraphFileNext);
            return;
            case 155:
            this.GraphComboA = ((System.Windows.Controls.ComboBox)(target));
            
            this.GraphComboA.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.GraphAxisChange);
            return;
            case 156:
            this.GraphComboB = ((System.Windows.Controls.ComboBox)(target));
            
            this.GraphComboB.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.GraphAxisChange);
            return;
            case 157:
            this.GraphOneOrAll = ((System.Windows.Controls.Button)(target));
            
            this.GraphOneOrAll.Click += new System.Windows.RoutedEventHandler(this.GraphDisplayOtherToggled);
            return;
            case 158:
            this.GraphRawData = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            
            this.GraphRawData.Checked += new System.Windows.RoutedEventHandler(this.DoGraphWindows);
            
            this.GraphRawData.Unchecked += new System.Windows.RoutedEventHandler(this.DoGraphWindows);
            return;
            case 159:
            this.GrpahRawDataImage = ((System.Windows.Controls.Image)(target));
            return;
            case 160:
            this.GraphStats = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            
            this.GraphStats.Checked += new System.Windows.RoutedEventHandler(this.DoGraphWindows);
            
            this.GraphStats.Unchecked += new System.Windows.RoutedEventHandler(this.DoGraphWindows);
            return;
            case 161:
            this.GrpahStatsBtnImage = ((System.Windows.Controls.Image)(target));
            return;
            case 162:
            this.GraphCopy = ((System.Windows.Controls.Button)(target));
            
            this.GraphCopy.Click += new System.Windows.RoutedEventHandler(this.GraphCopy_Click);
            return;
            case 163:
            this.GraphVPDBtn = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            
            this.GraphVPDBtn.Checked += new System.Windows.RoutedEventHandler(this.DoGraphWindows);
            
            this.GraphVPDBtn.Unchecked += new System.Windows.RoutedEventHandler(this.DoGraphWindows);
            return;
            case 164:
            this.GrpahVPDBtnImage = ((System.Windows.Controls.Image)(target));
            return;
            case 165:
            this.ExportTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 166:
            this.RDAMDownloadMethodHeading = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 167:
            this.RDAMDownloadMethodLabel = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 168:
            this.RDAMDownloadMethod = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 169:
            this.ExportWinchHeader = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 170:
            this.ExportWinchSpacing1 = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 171:
            this.ExportWinchDetail = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 172:
            this.ExportWinchSpacing2 = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 173:
            this.AMDownloadMethodHeading = ((System.Windows.Controls.TextBlock)(target));

            this.AMDownloadMethodHeading.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.test);
            return;
            case 174:
            this.AMDownloadMethodLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 175:
            this.AMDownloadMethod = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 176:
            this.AMDMCI1 = ((System.Windows.Controls.ComboBoxItem)(target));
            return;
            case 177:
            this.AMDMCI2 = ((System.Windows.Controls.ComboBoxItem)(target));
            return;
            case 178:
            this.ExportSelectHeading = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 179:
            this.ExportSelectFolderLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 180:
            this.txtExportFolder = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 181:

                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.btnSelectExportFolder_Click);

            return;
            case 182:
            this.btnSelectExportDir = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 183:
            this.checkBoxVP = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 184:
            this.checkBoxAML = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 185:
            this.checkBoxCARIS = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 186:
            this.checkBoxELAC = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 187:
            this.checkBoxHypack = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 188:
            this.checkBoxKongsberg = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 189:
            this.checkBoxResonSimplifiedProfile = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 190:
            this.checkBoxResonVelocityProfile = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 191:
            this.checkBoxSonardynePRO = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 192:
            this.checkBoxSonardyneSPI = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 193:
            this.checkBoxCSV = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 194:
            this.DataThinOn = ((System.Windows.Controls.Label)(target));
            return;
            case 195:
            this.ToggleDataThinning = ((WPFToggleSwitch.ToggleSwitch)(target));

            ((System.Windows.Controls.Primitives.ToggleButton)this.ToggleDataThinning).Checked += new System.Windows.RoutedEventHandler(this.ThinningToggleChanged);

            ((System.Windows.Controls.Primitives.ToggleButton)this.ToggleDataThinning).Unchecked += new System.Windows.RoutedEventHandler(this.ThinningToggleChanged);
            return;
            case 196:
            this.DataThinOff = ((System.Windows.Controls.Label)(target));
            return;
            case 197:
            this.ThinningToleranceLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 198:
            this.ThinningTolerance = ((System.Windows.Controls.TextBox)(target));
            return;
            case 199:
            this.ThinningToleranceUnits = ((System.Windows.Controls.Label)(target));
            return;
            case 200:
            this.DataThinNote1 = ((System.Windows.Controls.Label)(target));
            return;
            case 201:
            this.DataThinNote2 = ((System.Windows.Controls.Label)(target));
            return;
            case 202:
            this.checkBoxUDPKongsberg = ((System.Windows.Controls.CheckBox)(target));

            this.checkBoxUDPKongsberg.Checked += new System.Windows.RoutedEventHandler(this.KongsbergUDPAvailable);

            this.checkBoxUDPKongsberg.Unchecked += new System.Windows.RoutedEventHandler(this.KongsbergUDPUnavailable);
            return;
            case 203:
            this.KongsbergPort = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 204:
            this.SPKongsbergNetworkCard = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 205:
            this.SPKongsbergNetworkCardLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 206:
            this.KongsbergNetworkCard = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 207:
            this.Port4001 = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 208:
            this.Port4001Lbl = ((System.Windows.Controls.Label)(target));
            return;
            case 209:
            this.Port14002 = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 210:
            this.Port14002Lbl = ((System.Windows.Controls.Label)(target));
            return;
            case 211:
            this.KongsbergExtensionFileLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 212:
            this.txtExtensionFile = ((System.Windows.Controls.TextBox)(target));
            return;
            case 213:
            this.SelectExtensionBtn = ((System.Windows.Controls.Button)(target));

            this.SelectExtensionBtn.Click += new System.Windows.RoutedEventHandler(this.btnSelectExtensionFolder_Click);
            return;
            case 214:
            this.btnSelectExtensionFile = ((System.Windows.Controls.Label)(target));
            return;
            case 215:
            this.WinchControlTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 216:
            this.WinchSendMsg = ((System.Windows.Controls.CheckBox)(target));

            this.WinchSendMsg.Checked += new System.Windows.RoutedEventHandler(this.WinchAvailable);

            this.WinchSendMsg.Unchecked += new System.Windows.RoutedEventHandler(this.WinchUnavailable);
            return;
            case 217:
            this.WinchSendMsgLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 218:
            this.WinchIndented = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 219:
            this.spWinchNetworkCard = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 220:
            this.cmbWinchNetworkCardLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 221:
            this.cmbWinchNetworkCard = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 222:
            this.WinchPortLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 223:
            this.WinchPort = ((System.Windows.Controls.TextBox)(target));
            return;
            case 224:
            this.WinchTest = ((System.Windows.Controls.CheckBox)(target));

            this.WinchTest.Checked += new System.Windows.RoutedEventHandler(this.DoingWinchTest);

            this.WinchTest.Unchecked += new System.Windows.RoutedEventHandler(this.NotDoingWinchTest);
            return;
            case 225:
            this.WinchTestLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 226:
            this.WinchTestOutPnl = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 227:
            this.WinchTestOutLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 228:
            this.WinchTestOut = ((System.Windows.Controls.TextBox)(target));
            return;
            case 229:
            this.WinchTestInPnl = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 230:
            this.WinchTestInLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 231:
            this.WinchTestIn = ((System.Windows.Controls.TextBox)(target));
            return;
            case 232:
            this.MsgFromWinchCastCompleteLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 233:
            this.MsgFromWinchCastComplete = ((System.Windows.Controls.TextBox)(target));
            return;
            case 234:
            this.WinchPauseLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 235:
            this.WinchPause = ((System.Windows.Controls.TextBox)(target));
            return;
            case 236:
            this.WinchMsgLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 237:
            this.WinchMsg = ((System.Windows.Controls.TextBox)(target));
            return;
            case 238:
            this.WinchAppendSerialNo = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 239:
            this.WinchAppendSerialNoLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 240:
            this.WinchAppendDepth = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 241:
            this.WinchAppendDepthLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 242:
            this.WinchSeperatorLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 243:
            this.WinchSeperator = ((System.Windows.Controls.TextBox)(target));
            return;
            case 244:
            this.WinchEndMarkerLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 245:
            this.WinchEndMarker = ((System.Windows.Controls.TextBox)(target));
            return;
            case 246:
            this.WinchFirmwareErrorPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 247:
            this.WinchFirmwareErrorText = ((System.Windows.Documents.Paragraph)(target));
            return;
            case 248:
            this.WinchBTDongleErrorPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 249:
            this.WinchBTDongleErrorText = ((System.Windows.Documents.Paragraph)(target));
            return;
            case 250:
            
            ((System.Windows.Documents.Hyperlink)(target)).RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(this.HandleEmailLinkClick);
            return;
            case 251:
            this.WinchJoggleCheckBox = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 252:
            this.WinchJoggleOption = ((System.Windows.Controls.CheckBox)(target));

            this.WinchJoggleOption.Checked += new System.Windows.RoutedEventHandler(this.WinchJoggleAvailable);

            this.WinchJoggleOption.Unchecked += new System.Windows.RoutedEventHandler(this.WinchJoggleUnavailable);
            return;
            case 253:
            this.WinchJoggleOptionLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 254:
            this.WinchJoggleOptionsPanel1 = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 255:
            this.WinchFailCommsMsgLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 256:
            this.WinchFailCommsMsg = ((System.Windows.Controls.TextBox)(target));
            return;
            case 257:
            this.WinchJoggleOptionsPanel2 = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 258:
            this.WinchFailCommsReplyLbl = ((System.Windows.Controls.Label)(target));
            return;
            case 259:
            this.WinchFailCommsReply = ((System.Windows.Controls.TextBox)(target));
            return;
            case 260:
            this.ExportBtn = ((System.Windows.Controls.Button)(target));

            this.ExportBtn.Click += new System.Windows.RoutedEventHandler(this.DoTheRealExport);
            return;
            case 261:
            this.ExportExportBtn = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 262:
            this.StartAutomationBtn = ((System.Windows.Controls.Button)(target));

            this.StartAutomationBtn.Click += new System.Windows.RoutedEventHandler(this.StartAutomationBtnClicked);
            return;
            case 263:
            this.ExportStartBtn = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 264:
            this.DownloadTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 265:
            this.DownloadFilterPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 266:
            this.DownloadFilterButtonGrid = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 267:
            this.DownloadButtonGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 268:
            this.DBGR0 = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 269:
            this.DBGR1 = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 270:
            this.DBGR2 = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 271:
            this.DBGR3 = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 272:
            this.DBGC0 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 273:
            this.DBGC1 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 274:
            this.DBGC2 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 275:
            this.DBGC3 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 276:
            this.DBGC4 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 277:
            this.DBGC5 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 278:
            this.DownloadFileList = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 279:
            this.DownloadMainCheckbox = ((System.Windows.Controls.CheckBox)(target));

            this.DownloadMainCheckbox.Checked += new System.Windows.RoutedEventHandler(this.DownloadMainCheckboxChanged);

            this.DownloadMainCheckbox.Unchecked += new System.Windows.RoutedEventHandler(this.DownloadMainCheckboxChanged);
            return;
            case 280:
            this.DownloadMainCountLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 281:
            this.DownloadListDirText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 282:
            this.DownloadListDirRBAsc = ((System.Windows.Controls.RadioButton)(target));

            this.DownloadListDirRBAsc.Checked += new System.Windows.RoutedEventHandler(this.DLSortAsc);
            return;
            case 283:
            this.DownloadListDirRBDesc = ((System.Windows.Controls.RadioButton)(target));

            this.DownloadListDirRBDesc.Checked += new System.Windows.RoutedEventHandler(this.DLSortDesc);
            return;
            case 284:
            this.DownloadFileListHeaders = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 285:
            this.DownloadMainHead1 = ((System.Windows.Controls.Label)(target));
            return;
            case 286:
            this.DownloadMainHead2 = ((System.Windows.Controls.Label)(target));
            return;
            case 287:
            this.DownloadMainHead3 = ((System.Windows.Controls.Label)(target));
            return;
            case 288:
            this.DownloadableFileListView = ((System.Windows.Controls.ListView)(target));

            this.DownloadableFileListView.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.DownloadableFileListViewSelectionChanged);
            return;
            case 290:
            this.btnDoDownload = ((System.Windows.Controls.Button)(target));

            this.btnDoDownload.Click += new System.Windows.RoutedEventHandler(this.btnDoDownloadClicked);
            return;
            case 291:
            this.pnlDownloadMethodOption = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 292:
            this.DownlodM1Robust = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 293:
            this.ToggleEnhancedDownload = ((WPFToggleSwitch.ToggleSwitch)(target));

            ((System.Windows.Controls.Primitives.ToggleButton)this.ToggleEnhancedDownload).Checked += new System.Windows.RoutedEventHandler(this.DownloadToggleChanged);

            ((System.Windows.Controls.Primitives.ToggleButton)this.ToggleEnhancedDownload).Unchecked += new System.Windows.RoutedEventHandler(this.DownloadToggleChanged);
            return;
            case 294:
            this.DownlodM1Fast = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 295:
            this.pnlDeleteFilesOptions = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 296:
            this.btnDeleteSelected = ((System.Windows.Controls.Button)(target));

            this.btnDeleteSelected.Click += new System.Windows.RoutedEventHandler(this.btnDoDeleteFileClicked);
            return;
            case 297:
            this.btnDeleteAll = ((System.Windows.Controls.Button)(target));

            this.btnDeleteAll.Click += new System.Windows.RoutedEventHandler(this.btnDoDeleteAllClicked);
            return;
            case 298:
            this.HiddenTab = ((System.Windows.Controls.TabItem)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

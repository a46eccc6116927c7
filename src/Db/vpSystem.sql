-- vpSystem.db3: the program's texts, languages and instrument families.
CREATE TABLE Messages (
    MessageId INTEGER NOT NULL,
    LanguageId INTEGER NOT NULL,
    TheMessage TEXT NOT NULL,
    PRIMARY KEY (MessageId, LanguageId)
);
CREATE TABLE Language_cntry (
    Id_cntry INTEGER PRIMARY KEY,
    Language_cntry TEXT NOT NULL,
    Flag_cntry BLOB,
    English_cntry TEXT,
    CountryCode_cntry TEXT
);
CREATE TABLE instrument_lu_family (
    ID INTEGER PRIMARY KEY,
    Description TEXT NOT NULL,
    baud TEXT,
    stopbits TEXT,
    parity TEXT,
    databits TEXT,
    flowcontrol TEXT,
    charDelay TEXT,
    DownloadAckBytesLeftOver INTEGER NOT NULL DEFAULT 0
);
-- family is the first three digits of an instrument code; codePos counts the option digits
-- after them from 1, and codeVal is the digit there.
CREATE TABLE instrument_lu_options (
    family TEXT NOT NULL,
    codePos INTEGER NOT NULL,
    codeVal TEXT NOT NULL,
    ShowCustomer TEXT NOT NULL,
    TranslateMsgId INTEGER NOT NULL
);
-- A rule matches when each CodeNPos character of the code is CodeNVal; -999 skips that test.
-- The first matching rule by Sequence gives the instrument's name and picture.
CREATE TABLE InstImages (
    id INTEGER PRIMARY KEY,
    FamilyCode INTEGER NOT NULL,
    Sequence INTEGER NOT NULL,
    Code1Pos INTEGER NOT NULL,
    Code1Val INTEGER NOT NULL,
    Code2Pos INTEGER NOT NULL,
    Code2Val INTEGER NOT NULL,
    Code3Pos INTEGER NOT NULL,
    Code3Val INTEGER NOT NULL,
    Description TEXT,
    instPNG BLOB
);
INSERT INTO Language_cntry (Id_cntry, Language_cntry, Flag_cntry, English_cntry, CountryCode_cntry) VALUES (1, 'English', X'89504E470D0A1A0A0000000D494844520000001000000010080200000090916836000000144944415478DA63F84F226018D530AA61F86A0000AFADFD1F6DE8A0CA0000000049454E44AE426082', 'English', 'GB');
INSERT INTO instrument_lu_family (ID, Description, baud, stopbits, parity, databits, flowcontrol, charDelay, DownloadAckBytesLeftOver) VALUES (1, 'SVP', '115200', '1', 'None', '8', 'None', '0', 0);
INSERT INTO instrument_lu_options (family, codePos, codeVal, ShowCustomer, TranslateMsgId) VALUES ('001', 1, '0', 'Y', 5001);
INSERT INTO instrument_lu_options (family, codePos, codeVal, ShowCustomer, TranslateMsgId) VALUES ('001', 1, '1', 'Y', 5002);
INSERT INTO InstImages (id, FamilyCode, Sequence, Code1Pos, Code1Val, Code2Pos, Code2Val, Code3Pos, Code3Val, Description, instPNG) VALUES (1, 1, 1, -999, 0, -999, 0, -999, 0, 'SVP', X'89504E470D0A1A0A0000000D494844520000001000000010080200000090916836000000144944415478DA63F84F226018D530AA61F86A0000AFADFD1F6DE8A0CA0000000049454E44AE426082');
-- English texts (LanguageId 1) for the ids the code asks for as "M-nnnn" and by number.
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (1, 1, 'No instrument connected');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (30, 1, 'Instrument');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (33, 1, 'Connect to an instrument to see its settings.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (65, 1, 'Export finished.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (71, 1, 'By date');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (72, 1, 'Today');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (73, 1, 'Yesterday');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (77, 1, 'The download failed its checksum check.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (78, 1, 'Invalid date or time');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (79, 1, 'All');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (84, 1, 'selected');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (86, 1, 'Select at least one export format.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (87, 1, 'No files are selected.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (89, 1, 'Delete');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (90, 1, 'file(s) from this computer?');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (91, 1, 'Yes');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (92, 1, 'No');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (105, 1, 'Rows');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (106, 1, 'Max depth (m)');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (112, 1, 'System');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (121, 1, 'Delete');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (122, 1, 'file(s) from the instrument?');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (123, 1, 'The download will take about');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (124, 1, 'minute(s).');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (125, 1, 'Do you want to go on?');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (138, 1, 'Download');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (139, 1, 'Delete selected');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3002, 1, 'There are no files on the instrument to download.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3003, 1, 'No files are selected for download.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3007, 1, 'Select a language.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3009, 1, 'The export folder does not exist.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3010, 1, 'The winch port must be a number from 0 to 65535.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3011, 1, 'The winch pause must be a whole number.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3012, 1, 'From');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3013, 1, 'To');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3014, 1, 'Export formats');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3015, 1, 'Export folder');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3016, 1, 'Export');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3018, 1, 'Start');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3019, 1, 'Connecting...');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3020, 1, 'A new version of this program is available.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3021, 1, 'Download it from the website.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3038, 1, 'Robust');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3039, 1, 'Fast');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3040, 1, 'Instrument');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3041, 1, 'COM port');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3042, 1, 'Baud rate');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3043, 1, 'Data bits');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3044, 1, 'Parity');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3045, 1, 'Stop bits');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3046, 1, 'Flow control');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3047, 1, 'Character delay (ms)');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3048, 1, 'None');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3049, 1, 'Odd');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3050, 1, 'Even');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3051, 1, 'None');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3052, 1, 'XonXoff');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3053, 1, 'RequestToSend');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3054, 1, 'RequestToSendXOnXOff');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3055, 1, 'Connect');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3056, 1, 'Cancel');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3057, 1, 'No instrument');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3058, 1, 'The instrument was running casts and stopped them for this connection. Press Run to start them again.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3059, 1, 'SerialNumber or InstrumentCode is missing in ');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3060, 1, 'Unknown instrument code in ');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3065, 1, 'Clear card');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3066, 1, 'Delete every cast on the instrument''s card?');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3067, 1, 'Deleting...');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3068, 1, 'Could not open the serial port.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3071, 1, 'Date');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3072, 1, 'Time');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3073, 1, 'Size');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3101, 1, 'Language');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3102, 1, 'Check for a new version');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3103, 1, 'Always');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3104, 1, 'Never');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3105, 1, 'After this date');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3106, 1, 'Press OK to save the settings.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3107, 1, 'Settings');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3108, 1, 'Browse...');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3120, 1, 'Choose the extension file.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3121, 1, 'The extension file does not exist.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3122, 1, 'Extension file');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3123, 1, 'Send over UDP (Kongsberg)');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3124, 1, 'Port 4001');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3125, 1, 'Port 14002');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3131, 1, 'Thinning on');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3132, 1, 'Thinning off');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3133, 1, 'Thinning drops points that change the profile less than the tolerance.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3134, 1, 'With thinning off every point is exported.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3136, 1, 'Choose the network card for the UDP export.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3137, 1, 'Choose the network card for the winch.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3138, 1, 'Winch messages need a Bluetooth link that reports a dropped signal.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3139, 1, 'Thinning tolerance (0.01 to 2)');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3140, 1, 'Network card');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3141, 1, 'Enter a number for the thinning tolerance.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3142, 1, 'The thinning tolerance must be from 0.01 to 2.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3145, 1, 'Could not send the UDP message: ');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3146, 1, 'Could not read the cast file: ');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3147, 1, 'Could not read the extension file: ');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3148, 1, 'Could not send the winch message: ');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3149, 1, 'No reply from the winch.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3150, 1, 'The instrument did not reconnect over Bluetooth.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3151, 1, 'No answer from the instrument after 3 tries.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3152, 1, 'Could not read the data from the instrument after 3 tries.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3217, 1, 'Send winch messages');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3218, 1, 'Network card');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3219, 1, 'Port');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3220, 1, 'Pause');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3221, 1, 'Message');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3222, 1, 'Append serial number');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3223, 1, 'Append depth');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3224, 1, 'Separator');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3225, 1, 'End marker');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3226, 1, 'Joggle the winch when the link fails');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3227, 1, 'Joggle message');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3228, 1, 'Joggle reply');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3229, 1, 'Winch messages need newer instrument firmware. Contact');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3230, 1, 'Winch messages need a Bluetooth dongle that reports a dropped signal. Contact');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3231, 1, 'Enter the winch test message.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3232, 1, 'Enter the winch test reply.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3233, 1, 'The winch did not answer the test.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3234, 1, 'Choose the GPS COM port.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3235, 1, 'Enter the GPS NMEA sentence.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3240, 1, 'Enter the GPS baud rate.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3241, 1, 'The GPS baud rate must be a number.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3247, 1, 'An urgent firmware update is available for this instrument:');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3253, 1, 'Could not open the external GPS port.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3254, 1, 'The GPS and the instrument cannot share a COM port.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3255, 1, 'External GPS');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3256, 1, 'Position');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3257, 1, 'Latitude');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3258, 1, 'Longitude');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3259, 1, 'Instrument updated');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3260, 1, 'Send position to instrument');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3261, 1, 'Last update');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3262, 1, 'Not yet');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3263, 1, 'Order');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3264, 1, 'Oldest first');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3265, 1, 'Newest first');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3266, 1, 'Graphs');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3267, 1, 'Show a notice when a graph is copied');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3268, 1, 'External GPS');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3269, 1, 'Use an external GPS');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3270, 1, 'GPS COM port');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3271, 1, 'GPS baud rate');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3272, 1, 'GPS NMEA sentence');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3273, 1, 'shown');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3274, 1, 'also');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3275, 1, 'without position');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3290, 1, 'Could not export');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (3291, 1, 'No data to export in');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (4004, 1, 'Last message from the maker');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (4005, 1, 'Information');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (4010, 1, 'Download method');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (4011, 1, 'Winch control');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (4012, 1, 'Test the winch');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (4013, 1, 'Test message');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (4014, 1, 'Test reply');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (4015, 1, 'Winch message when a cast is complete');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5001, 1, 'Pressure and sound velocity sensors');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5002, 1, 'Pressure, temperature and sound velocity sensors');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5101, 1, 'Serial number');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5111, 1, 'The instrument refused the command.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5112, 1, 'The instrument''s answer could not be read.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5113, 1, 'Waiting for the instrument...');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5120, 1, 'Site information');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5121, 1, 'Samples per second');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5122, 1, 'Save');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5123, 1, 'The settings are saved on the instrument.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5124, 1, 'At most 40 plain characters, without semicolons.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5140, 1, 'From date');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5141, 1, 'To date');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5143, 1, 'The cast could not be read.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (5144, 1, 'The cast could not be downloaded.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (99991, 1, 'Enter the joggle message.');
INSERT INTO Messages (MessageId, LanguageId, TheMessage) VALUES (99992, 1, 'Enter the joggle reply.');

-- Sample database of the SQL Server stand-in (SQLite), loaded anew at each start of the stand-in.

-- The organisation tree: Company > Administration, Production > Assembly, Sales.
create table Strom (IDStrom integer primary key, IDRodic integer, Nazev nvarchar(100) not null);
insert into Strom values (1, null, 'Company'), (2, 1, 'Administration'), (3, 1, 'Production'), (4, 3, 'Assembly'), (5, 1, 'Sales');

-- Priznaky 0x01 and 0x02 bar the login; Prava: 0x01 administrator, 0x02 attendance administrator, 0x04 attendance operator.
create table Osoby (IDOsoba integer primary key, IDStrom integer not null, Prijmeni nvarchar(50) not null, Jmeno nvarchar(50) not null,
    LoginJmeno nvarchar(50) collate nocase, LoginHeslo nvarchar(100), Priznaky integer not null, Prava integer not null);
insert into Osoby values
    (1, 2, 'Novak', 'Jan', 'admin', 'admin123', 0, 1),
    (2, 2, 'Svoboda', 'Petr', 'attadmin', 'attadmin1', 0, 2),
    (3, 2, 'Dvorak', 'Karel', 'operator', 'operator1', 0, 4),
    (4, 4, 'Cerny', 'Tomas', 'employee', 'employee1', 0, 0),
    (5, 5, 'Kral', 'Eva', 'seller', 'seller123', 0, 0),
    (6, 3, 'Bila', 'Anna', 'worker', 'worker123', 0, 0),
    (7, 3, 'Blaha', 'Ivo', 'blocked', 'blocked1', 1, 0),
    (8, 3, 'Adamec', 'Olga', 'deleted', 'deleted1', 2, 0);

-- The folders granted to attendance operators; a grant covers the folder's sub-folders.
create table OperatoriStrom (IDOsoba integer not null, IDStrom integer not null);
insert into OperatoriStrom values (3, 3);

-- Colours are hexadecimal RGB; ZobrazitST: shown by the web application.
create table Statusy (IDStatus integer primary key, Nazev nvarchar(50) not null, BarvaTextu nvarchar(6) not null, BarvaPozadi nvarchar(6) not null, ZobrazitST integer not null);
insert into Statusy values (1, 'Arrival', 'FFFFFF', '43AC6A', 1), (2, 'Departure', 'FFFFFF', 'F04124', 1), (3, 'Lunch', '000000', 'E7E7E7', 1), (4, 'Doctor', 'FFFFFF', '7A5C99', 0);

create table Udalosti (IDUdalost integer primary key, IDOsoba integer not null, Cas datetime not null, IDStatus integer not null);
insert into Udalosti (IDOsoba, Cas, IDStatus) values
    (4, '2026-11-02 06:45:00', 4), (4, '2026-11-02 07:58:12', 1), (4, '2026-11-02 11:30:00', 3), (4, '2026-11-02 16:02:40', 2),
    (4, '2026-11-03 07:55:00', 1), (4, '2026-11-03 15:40:00', 2),
    (4, '2026-12-01 08:01:00', 1), (4, '2026-12-01 16:00:00', 2),
    (5, '2026-11-30 08:10:00', 1), (5, '2026-12-01 09:00:00', 4),
    (6, '2026-12-01 06:30:00', 1), (6, '2026-12-01 11:00:00', 3);

-- The database version (73 is the one the site needs) and the version that the server recorded.
create table Verze (Nazev nvarchar(50) primary key, Hodnota integer);
insert into Verze values ('Databaze', 73), ('Server', 20310);

-- Stored procedures: name and statement, run with the call's parameters.
-- Columns of both: 0 event, 1 time, 2 status, 3 status name, 4 background colour, 5 text colour.
create table Procedury (Nazev nvarchar(100) primary key, Prikaz nvarchar(4000) not null);
insert into Procedury values
    ('GetLastSTStatus', 'select u.IDUdalost, u.Cas, s.IDStatus, s.Nazev, s.BarvaPozadi, s.BarvaTextu from Udalosti u join Statusy s on s.IDStatus = u.IDStatus
        where u.IDOsoba = @IDOsoba order by u.Cas desc limit 1'),
    ('GetMonthSTStatuses', 'select u.IDUdalost, u.Cas, s.IDStatus, s.Nazev, s.BarvaPozadi, s.BarvaTextu from Udalosti u join Statusy s on s.IDStatus = u.IDStatus
        where u.IDOsoba = @IDOsoba and u.Cas >= @From and u.Cas < @To order by u.Cas');

-- Translation strings of every form the site reads, in English.
create table Preklady (Aplikace nvarchar(50) not null, Formular nvarchar(50) not null, Jazyk nvarchar(10) not null, Klic nvarchar(100) not null, Text nvarchar(1000) not null);
insert into Preklady select 'GARMENIXAdministrator.ST', column1, 'en', column2, column3 from (values
    ('General', 'AppTitle', 'GARMENIX Administrator.ST'),
    ('General', 'MinDatabaseVersionFailed', 'Current database version is less than required ({0}). Contact your system administrator please.'),
    ('General', 'MinGARMENIXServerVersionFailed', 'Current GARMENIX Server program version is lower than required, or it was not connected yet. Contact your system administrator please.'),
    ('General', 'LicFail', 'Your system does not contain required licenses for this application. The application runs in demo mode. You can display only the first record of the logged user in selected month.'),
    ('General', 'InsufficientAccessRights', 'Insufficient access rights.'),
    ('General', 'Logout', 'sign out'),
    ('General', 'NoSTTAConfiguration', 'The configuration does not contain any statuses which should be displayed in the application'),
    ('General', 'TimeFormat', 'HH:mm:ss'),
    ('General', 'DateTimeFormat', 'yyyy/MM/dd HH:mm:ss'),
    ('General', 'January', 'January'), ('General', 'February', 'February'), ('General', 'March', 'March'),
    ('General', 'April', 'April'), ('General', 'May', 'May'), ('General', 'June', 'June'),
    ('General', 'July', 'July'), ('General', 'August', 'August'), ('General', 'September', 'September'),
    ('General', 'October', 'October'), ('General', 'November', 'November'), ('General', 'December', 'December'),
    ('General', 'Monday', 'Monday'), ('General', 'Tuesday', 'Tuesday'), ('General', 'Wednesday', 'Wednesday'),
    ('General', 'Thursday', 'Thursday'), ('General', 'Friday', 'Friday'), ('General', 'Saturday', 'Saturday'), ('General', 'Sunday', 'Sunday'),
    ('General', 'Information', 'Information'), ('General', 'Warning', 'Warning'), ('General', 'Error', 'Error'),
    ('General', 'SQLError', 'SQL error'), ('General', 'LowDBVersion', 'Low DB version'),
    ('Default', 'ComingOverview', '{0} {1} ({2}) - entry and exit overview ({3} {4})'),
    ('Default', 'Unauthorized', 'You are not authorized to view selected user''s data'),
    ('Default', 'NoData', 'No data to display for selected month'),
    ('Default', 'Previous', 'previous'),
    ('Default', 'Next', 'next'),
    ('Classes', 'ClassesOverview', 'Classes'),
    ('Classes', 'UnauthorizedNoClasses', 'You are not authorized to view any classes'),
    ('Classes', 'UnauthorizedClass', 'You are not authorized to view selected class'),
    ('Classes', 'UnknownTAStatus', '???'),
    ('Login', 'LoginHeader', 'Log in'),
    ('Login', 'LoginName', 'Login name'),
    ('Login', 'LoginNameHelp', 'enter login name'),
    ('Login', 'Password', 'Password'),
    ('Login', 'PasswordHelp', 'enter password'),
    ('Login', 'LoginButton', 'Log in'),
    ('Login', 'ErrorMessage', 'Invalid login name or password'),
    ('UserSetting', 'GeneralError', 'General error'),
    ('UserSetting', 'UserSetting', 'User setting'),
    ('UserSetting', 'UserSettingUser', 'User setting of user'),
    ('UserSetting', 'CurrentPasswordHeader', 'Identity verification'),
    ('UserSetting', 'CurrentPassword', 'Current password'),
    ('UserSetting', 'CurrentPasswordTextBoxTooltip', 'enter current password'),
    ('UserSetting', 'CurrentPasswordTooltip', 'Enter current password'),
    ('UserSetting', 'CurrentPasswordErrorMismatch', 'Entered password is not valid'),
    ('UserSetting', 'LoginNameHeader', 'Change login name'),
    ('UserSetting', 'NewLoginName', 'New login name'),
    ('UserSetting', 'RetypeLoginName', 'Retype login name'),
    ('UserSetting', 'NewLoginNameTooltip', 'Enter new login name<br/>Format: min. 5 characters'),
    ('UserSetting', 'RetypeLoginNameTooltip', 'Retype new login name'),
    ('UserSetting', 'LoginNameTextBoxTooltip', 'enter new login name'),
    ('UserSetting', 'RetypeLoginNameTextBoxTooltip', 'retype new login name'),
    ('UserSetting', 'LoginNameSaved', 'New login name saved'),
    ('UserSetting', 'LoginNameErrorMismatch', 'Entered login names mismatch'),
    ('UserSetting', 'LoginNameErrorTooShort', 'Entered login name is too short'),
    ('UserSetting', 'LoginNameErrorAlreadyUsed', 'Entered login name is already used'),
    ('UserSetting', 'PasswordHeader', 'Change password'),
    ('UserSetting', 'NewPassword', 'New password'),
    ('UserSetting', 'RetypePassword', 'Retype password'),
    ('UserSetting', 'NewPasswordTooltip', 'Enter new password<br/>Format: min. 5 characters'),
    ('UserSetting', 'RetypePasswordTooltip', 'Retype new password'),
    ('UserSetting', 'PasswordTextBoxTooltip', 'enter new password'),
    ('UserSetting', 'RetypePasswordTextBoxTooltip', 'retype new password'),
    ('UserSetting', 'PasswordSaved', 'New password saved'),
    ('UserSetting', 'PasswordErrorMismatch', 'Entered passwords mismatch'),
    ('UserSetting', 'PasswordErrorTooShort', 'Entered password is too short'),
    ('UserSetting', 'Save', 'Save'),
    ('Menu', 'User', 'User'),
    ('Menu', 'Classes', 'Classes'),
    ('Menu', 'Setting', 'Setting'),
    ('Menu', 'Logout', 'Log out'),
    ('Options', 'Options', 'Options'));

namespace ZalnoRen.Database
{
    /// <summary>
    /// The schema of database version 1, the starting point of DBUpdatesHelperV2..V13.
    /// Tables and columns that the updates add themselves are not part of it.
    /// </summary>
    internal static class SQLiteDbSchema
    {
        /// <summary>
        /// CREATE TABLE statements of version 1.
        /// </summary>
        public const string VersionOne =
            "CREATE TABLE Settings (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, settingGroup CHAR, settingDescription CHAR, settingValue CHAR);" +
            "CREATE TABLE Codesets (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, codesetGroup CHAR, codesetName CHAR, codesetDescription CHAR, codesetShortDescription CHAR, codesetValue CHAR, codesetValueSpecial CHAR, codesetRuw BOOLEAN, codesetActive BOOLEAN);" +
            "CREATE TABLE Users (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, name CHAR, personalNumber CHAR(4), inseminatorType INTEGER, farmNumber CHAR(8));" +
            "CREATE TABLE Farms (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, numberOfFarm CHAR(8), nameOfFarm CHAR, district CHAR, street CHAR, countryCode CHAR, zip CHAR, city CHAR, methodOfPayment INTEGER, regularTechnicianNumber CHAR(4), isMemberOfMlp INTEGER, useTestBulls INTEGER, status INTEGER, paidBy INTEGER, fixedLinePhonenumber CHAR, mobilePhonenumber CHAR);" +
            "CREATE TABLE Animals (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, farmId INTEGER, earNumber CHAR(15), countryCodeId INTEGER, nameOfAnimal CHAR, barnNumber CHAR, fivePositionsEarNumber CHAR(5), tenPositionsEarNumber CHAR(10), twelvePositionsEarNumber CHAR(12), dateOfBirth DATETIME, lastInseminationDate DATETIME, bicOfFather CHAR, numberOfFather CHAR, nameOfFather CHAR);" +
            "CREATE TABLE Copulation (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, animalId INTEGER, bullNr CHAR(8));" +
            "CREATE TABLE Bulls (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, amountOfInseminations INTEGER, breed CHAR, evaluated INTEGER, lastInseminationDate DATETIME, nameOfBull CHAR, nameOfFather CHAR, nameOfMotherFather CHAR, numberOfBull CHAR(8), price DECIMAL);" +
            "CREATE TABLE BullStocks (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, bullId INTEGER, farmId INTEGER, chargeNumber CHAR, amount INTEGER);" +
            "CREATE TABLE BullStorages (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, bullNumber CHAR(8), bullName CHAR, containerFree INTEGER, shelfFree INTEGER, containerPrepaid INTEGER, shelfPrepaid INTEGER);" +
            "CREATE TABLE FarmStorages (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, farmNumber CHAR(8), farmName CHAR, container INTEGER, shelf INTEGER);" +
            "CREATE TABLE Charge (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, bullNumber CHAR(8), farmNumber CHAR(8), containerNumber CHAR, chargeNumber CHAR);" +
            "CREATE TABLE ServiceFees (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, serviceCodesetId INTEGER, amount DECIMAL, validFromDate DATETIME, validUntilDate DATETIME);" +
            "CREATE TABLE Processes (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, processNumber CHAR(10), farmNumber CHAR(8), date DATETIME, status BOOLEAN);" +
            "CREATE TABLE Insemination (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, processNumber CHAR(10), dataset CHAR(8), date DATETIME, technicianNumber CHAR(4), farmNumber CHAR(8), earNumber CHAR(15), animalType INTEGER, counter INTEGER, bullNumber CHAR(8), barnNumber CHAR(5), animalName CHAR(30), fee DECIMAL, portion INTEGER, representationType INTEGER, representative CHAR(4), paymentMethod INTEGER, paidBy INTEGER, container CHAR(4), embryoTransfer INTEGER, chargeNumber CHAR(30), datasetStatus INTEGER, timestamp DATETIME);" +
            "CREATE TABLE Services (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, processNumber CHAR(10), dataset CHAR(8), date DATETIME, technicianNumber CHAR(4), farmNumber CHAR(8), paymentMethod INTEGER, earNumber CHAR(15), fee DECIMAL, orderNumberBasePrice INTEGER, orderNumberService INTEGER, orderNumberTimeUnit INTEGER, amount INTEGER, timeUnit INTEGER, reason INTEGER, datasetStatus INTEGER, timestamp DATETIME, specialValue INTEGER);" +
            "CREATE TABLE Movements (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, regularTechnicianId INTEGER, outflowStorageTechnicianId INTEGER, outflowStorageFarmId INTEGER, inflowStorageTechnicianId INTEGER, inflowStorageFarmId INTEGER, bullId INTEGER, chargeNumber CHAR, portions INTEGER, numberOfDeliveryOrder CHAR(8), sequenceNumber INTEGER(4), date DATETIME, bookingType INTEGER, movementType INTEGER, reasonOfLoss INTEGER, inseminationDataset CHAR, status BOOLEAN);" +
            "CREATE TABLE Inventory (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, dataset CHAR(8), date DATETIME, technicianNumber CHAR(4), personalNumber CHAR(4));" +
            "CREATE TABLE DataEntryLog (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, date DATETIME NOT NULL, farmNumber CHAR(8) NOT NULL, earNumber CHAR(15) NOT NULL, bullNumber CHAR(8) NOT NULL, stockDecreased CHAR(8));" +
            "CREATE TABLE ExportProtocol (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, smallestDataset CHAR(8), biggestDataset CHAR(8), amountOfInseminations INTEGER, amountOfServices INTEGER, amountOfMovements INTEGER, timestamp DATETIME, technician CHAR(4));" +
            "CREATE TABLE Zuchtwerte (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, bullenNummer CHAR(8), genomisch CHAR, geburtsdatum CHAR, zuechter CHAR, besitzer CHAR, vatername CHAR, vatersVatername CHAR, muttersName CHAR, muttersVatername CHAR, muttersMuttername CHAR, abstammungS3Z1 CHAR, abstammungS3Z2 CHAR, RZM CHAR, RZE CHAR, RZS CHAR, RZN CHAR, RZR CHAR, RZG CHAR, RZMSicherheit CHAR, RZESicherheit CHAR, RZSSicherheit CHAR, RZNSicherheit CHAR, RZRSicherheit CHAR, RZGSicherheit CHAR, Eigenschaft1 CHAR, Eigenschaft2 CHAR, Eigenschaft3 CHAR, Eigenschaft4 CHAR, Eigenschaft5 CHAR, milchKg CHAR, fettProz CHAR, fettKg CHAR, eiweissProz CHAR, eiweissKg CHAR, milchTyp CHAR, koerper CHAR, fundament CHAR, euter CHAR, groesse INTEGER, milchcharakter INTEGER, koerpertiefe INTEGER, staerke INTEGER, beckenneigung INTEGER, beckenbreite INTEGER, hinterbeinwinklung INTEGER, klauenwinkel INTEGER, sprunggelenk INTEGER, hinterbeinstellung INTEGER, bewegung INTEGER, hintereuterhoehe INTEGER, zentralband INTEGER, strichplazierungVorne INTEGER, strichplazierungHinten INTEGER, vordereuterAufhaengung INTEGER, eutertiefe INTEGER, strichlaenge INTEGER, aAaCode CHAR, RZD CHAR, RZKm CHAR, RZKd CHAR, RZDSicherheit CHAR, RZKmSicherheit CHAR, RZKdSicherheit CHAR);" +
            "PRAGMA user_version=1;";
    }
}

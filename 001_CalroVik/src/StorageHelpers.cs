using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace SOLMEREN
{
    /// <summary>
    /// Строка документа в хранилище данных (DataStorage) по своей схеме, как SmetHideDataStorage.
    /// Запись выполняется внутри открытой транзакции вызывающего кода.
    /// </summary>
    public class DocumentStringStorage
    {
        private readonly Document _document;
        private readonly Guid _schemaId;
        private readonly string _schemaName;
        private readonly string _fieldName;

        protected DocumentStringStorage(Document document, string schemaId, string schemaName, string fieldName)
        {
            _document = document;
            _schemaId = new Guid(schemaId);
            _schemaName = schemaName;
            _fieldName = fieldName;
        }

        private Schema GetSchema()
        {
            Schema schema = Schema.Lookup(_schemaId);
            if (schema != null)
            {
                return schema;
            }

            var schemaBuilder = new SchemaBuilder(_schemaId);
            schemaBuilder.SetSchemaName(_schemaName)
                .AddSimpleField(_fieldName, typeof(string));

            return schemaBuilder.Finish();
        }

        public void Write(string text)
        {
            DataStorage dataStorage = GetDataStorage(true);

            Entity entity = new Entity(GetSchema());

            entity.Set(_fieldName, text);

            dataStorage.SetEntity(entity);
        }

        public string Read()
        {
            var dataStorage = GetDataStorage();

            if (dataStorage == null)
            {
                return string.Empty;
            }

            return dataStorage.GetEntity(GetSchema()).Get<string>(_fieldName);
        }

        //Если хранилище данных не найдено и его нужно создать, Revit автоматически запишет схему в хранилище данных
        private DataStorage GetDataStorage(bool createIfNotExists = false)
        {
            var storage = new FilteredElementCollector(_document)
                                .OfClass(typeof(DataStorage))
                                .OfType<DataStorage>()
                                .FirstOrDefault(s => s.GetEntity(GetSchema()).IsValid());

            if (storage != null || !createIfNotExists)
            {
                return storage;
            }

            return DataStorage.Create(_document);
        }
    }

    /// <summary>
    /// Сметная структура документа (XML: root/EstimateInformation/Item/Links/Item[@Value]).
    /// </summary>
    public class AdnSettingsDataStorageHelper : DocumentStringStorage
    {
        public AdnSettingsDataStorageHelper(Document document)
            : base(document, "B11187CD-BB06-47AC-88E0-717D5412F934", "SmetStructure", "smetXML") { }
    }

    /// <summary>
    /// Путь к файлу с пользовательскими параметрами (UserParams.txt).
    /// </summary>
    public class UserParamsStorage : DocumentStringStorage
    {
        public UserParamsStorage(Document document)
            : base(document, "B22287CD-BB06-47AC-88E0-717D5412F934", "UserParams", "userParamsPath") { }
    }

    /// <summary>
    /// Состояние восьми флажков окна дублирования сметного свойства ("0"/"1" на флажок).
    /// </summary>
    public class StorageForCopeCheckBox : DocumentStringStorage
    {
        public StorageForCopeCheckBox(Document document)
            : base(document, "B33387CD-BB06-47AC-88E0-717D5412F934", "CopyCheckBox", "checkBoxes") { }
    }

    /// <summary>
    /// Настройки документа: площади проемов по типам ("typeId*area>typeId*area>").
    /// </summary>
    public class SettingsDataStorage : DocumentStringStorage
    {
        public SettingsDataStorage(Document document)
            : base(document, "B44487CD-BB06-47AC-88E0-717D5412F934", "SettingsSOLMEREN", "settings") { }
    }

    /// <summary>
    /// Id последних скрытых элементов ("id, id, ..."): хранилище SmetHideDataStorage (схема SmetShem).
    /// </summary>
    public class DataLastElementsHide
    {
        private readonly SmetHideDataStorage _storage;

        public DataLastElementsHide(Document document)
        {
            _storage = new SmetHideDataStorage(document);
        }

        public void WriteListHide(string listId)
        {
            _storage.Write(listId);
        }

        public string ReadListHide()
        {
            return _storage.Read();
        }
    }

    /// <summary>
    /// Версия Revit, сохраненная при запуске (ControlledApplication.VersionName).
    /// </summary>
    public static class VersionRevit
    {
        private static string _version = string.Empty;

        public static void SetVersion(string version)
        {
            _version = version;
        }

        public static string GetVersion()
        {
            return _version;
        }

        public static void GetSelectedUserVar(out string userVar)
        {
            userVar = _version;
        }
    }
}

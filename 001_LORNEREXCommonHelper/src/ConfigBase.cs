/*
 * Base class for settings objects stored as JSON. The protected filePath is the state all members
 * share: SaveByPath and InitByPath set it, and Save and Init reuse it. SaveAsByPath writes
 * elsewhere and then restores it. Loading returns a new T instead of filling this instance.
 * Exceptions that reach these methods are logged to the "Error" log and reported as false or
 * default(T).
 */
namespace LORNEREX.CommonHelper
{
    public class ConfigBase
    {
        /// <summary>
        /// Empty until a method that takes a path runs. Until then Save writes to an empty path,
        /// which fails and returns false, and Init finds no file and returns default(T).
        /// </summary>
        protected string filePath = string.Empty;


        #region 工具

        /// <summary>
        /// 保存配置文件实例
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            try
            {
                return JsonHelper.SerializeToFile(this, filePath);
            }
            catch (Exception ex)
            {
                logMangerError.RecordError(ex);
                return false;
            }
        }
        public bool SaveByPath(string path)
        {
            try
            {
                filePath = path;
                return JsonHelper.SerializeToFile(this, path);
            }
            catch (Exception ex)
            {
                logMangerError.RecordError(ex);
                return false;
            }
        }
        public bool SaveAsByPath(string path)
        {
            try
            {
                var backupFilePath = filePath;
                filePath = path;
                var result = JsonHelper.SerializeToFile(this, path);
                // Restoring the old path keeps later Save calls writing to the original file
                // rather than to the copy.
                filePath = backupFilePath;
                return result;
            }
            catch (Exception ex)
            {
                logMangerError.RecordError(ex);
                return false;
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        public T Init<T>()
        {
            T config = default(T);
            try
            {
                var result = JsonHelper.DeserializeFromFile<T>(filePath);
                // Nothing is copied into this instance, so callers must keep the returned T. A
                // missing or unparsable file gives default(T), which is null for class types.
                if (result != null && result is T)
                {
                    return (T)result;
                }
                else
                {
                    return config;
                }
            }
            catch (Exception ex)
            {
                logMangerError.RecordError(ex);
                return config;
            }
        }

        public T InitByPath<T>(string path)
        {
            T config = default(T);
            try
            {
                // The path is kept even when the file is missing, so a later Save creates the file
                // there.
                filePath = path;
                var result = JsonHelper.DeserializeFromFile<T>(path);
                if (result != null && result is T)
                {
                    return (T)result;
                }
                else
                {
                    return config;
                }
            }
            catch (Exception ex)
            {
                logMangerError.RecordError(ex);
                return config;
            }
        }

        LogWriter logMangerError = new LogWriter("Error");

        #endregion


        /// <summary>
        /// Serializes the runtime type, so a subclass's public members appear. The JSON library's
        /// default rules leave out the protected path and the private logger.
        /// </summary>
        public override string ToString()
        {
            return JsonHelper.Serialize(this);
        }
    }
}

/*
 * Moves data between Excel workbooks, read and written with NPOI, and DataTable objects, and turns
 * typed lists into DataTables. Reading goes through GetValueType, which maps each cell to a bool,
 * double, string, error code or null. ExcelToTable names the columns from the first row, while
 * GetTableBySheet keeps that row as data. Writing builds an .xlsx workbook, serializes it to
 * memory and then writes the bytes to the file; SaveToExcel does the same for a workbook built
 * elsewhere. GetValue and Getstringvalue read one cell as text or int when the caller knows the
 * expected type.
 */
using System.Collections;
using System.Data;
using System.Reflection;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace LORNEREX.CommonHelper
{


    public static class ExcelHelper
    {
        /// <summary>
        /// 根据excel路径返回datatable集合
        /// </summary>
        /// <param name="file">excel文件路径</param>
        /// <returns>返回datatable集合</returns>
        public static DataTable ExcelToTable(string file)
        {
            DataTable dt = new DataTable();
            IWorkbook workbook;
            // The file is opened before the extension is checked, so a missing file throws even
            // when the extension is unsupported. Only .xlsx and .xls, in any case, are read;
            // anything else returns null.
            string fileExt = Path.GetExtension(file).ToLower();
            using FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
            if (fileExt == ".xlsx")
            {
                workbook = new XSSFWorkbook(fs);
            }
            else if (fileExt == ".xls")
            {
                workbook = new HSSFWorkbook(fs);
            }
            else
            {
                workbook = null;
            }
            if (workbook == null)
            {
                return null;
            }
            //这里忽略其他的sheet，只导入sheet(0),如果你要导入第N张Sheet表，请把下面0换成N-1即可
            ISheet sheet = workbook.GetSheetAt(0);
            // The first row that holds data, not necessarily row 0, supplies the column names.
            IRow headerRow = sheet.GetRow(sheet.FirstRowNum);

            //一行最后一个cell的编号 即总的列数   
            List<int> columns = new List<int>();
            for (int j = 0; j < headerRow.LastCellNum; j++)
            {
                object obj = GetValueType(headerRow.GetCell(j));
                // A blank or missing header cell gets the name Columns plus its index, such as
                // Columns3. Two equal header texts make DataTable throw on the duplicate column
                // name.
                if (obj == null || obj.ToString() == string.Empty)
                {
                    dt.Columns.Add(new DataColumn("Columns" + j.ToString()));
                }
                else
                    dt.Columns.Add(new DataColumn(obj.ToString()));
                columns.Add(j);
            }
            // Data starts one row below the header, and LastRowNum is inclusive. A row whose cells
            // all read as empty is dropped, so blank lines leave no gaps in the table.
            for (int i = (sheet.FirstRowNum + 1); i <= sheet.LastRowNum; i++)
            {
                DataRow dr = dt.NewRow();
                bool hasValue = false;
                foreach (int j in columns)
                {
                    // A physically missing row makes GetRow return null; its cells read as empty
                    // and the row is skipped.
                    dr[j] = GetValueType(sheet.GetRow(i)?.GetCell(j));
                    if (dr[j] != null && dr[j].ToString() != string.Empty)
                    {
                        hasValue = true;
                    }
                }
                if (hasValue)
                {
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }


        /// <summary>
        /// 保存excel
        /// </summary>
        /// <param name="file">excel文件路径</param>
        /// <param name="workbook">工作簿</param>
        /// <returns></returns>
        public static bool SaveToExcel(string file, IWorkbook workbook)
        {
            // The workbook is serialized to a memory buffer first, and the bytes are then written
            // in one call. An exception in either step returns false.
            try
            {
                //将excel写入流
                MemoryStream ms = new MemoryStream();
                // The second argument tells NPOI to leave the memory stream open, so ToArray can
                // still read it.
                workbook.Write(ms, true);
                byte[] buff = ms.ToArray();
                // CheckDic tests for a directory, not a file, at this path. When none exists,
                // FileMode.Create makes the file, or truncates an existing one, before the buffer
                // is written.
                if (DicHelper.CheckDic(file))
                {

                    //创建文件流写入文件
                    using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Write))
                    {
                        fs.Write(buff, 0, buff.Length);
                        fs.Flush();
                    }
                }
                else
                {
                    //创建excel
                    using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(buff, 0, buff.Length);
                        fs.Flush();
                    }
                }
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Always builds an .xlsx workbook, whatever the file's extension. It has no catch, so
        /// errors reach the caller.
        /// </summary>
        public static void TableToExcel(DataTable dt, string file)
        {

            // 创建 工作簿
            IWorkbook workbook = new XSSFWorkbook();
            // 创建 工作表
            ISheet sheet = string.IsNullOrEmpty(dt.TableName) ? workbook.CreateSheet("sheet0") : workbook.CreateSheet(dt.TableName);

            // 创建 行（表头）
            IRow headrow = sheet.CreateRow(0);
            // Row 0 holds the column names, so data row i is written to sheet row i + 1.
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                ICell cell = headrow.CreateCell(i);
                cell.SetCellValue(dt.Columns[i].ColumnName); //填列名
            }

            // 把 DataTable 中的 数据 写入 工作簿
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // 创建 数据行
                IRow row = sheet.CreateRow(i + 1);
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    ICell cell = row.CreateCell(j);
                    // Every value is written as text through ToString, so numbers and dates become
                    // string cells and DBNull becomes an empty string.
                    cell.SetCellValue(dt.Rows[i][j].ToString()); //向单元格写值
                }
            }

            //将excel写入流
            MemoryStream ms = new MemoryStream();
            workbook.Write(ms, true);
            byte[] buff = ms.ToArray();
            if (DicHelper.CheckDic(file))
            {

                //创建excel
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Write))
                {
                    fs.Write(buff, 0, buff.Length);
                    fs.Flush();
                }
            }
            else
            {
                //创建excel
                using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(buff, 0, buff.Length);
                    fs.Flush();
                }
            }
        }


        /// <summary>
        /// 把一个excelsheet装换成datatable
        /// </summary>
        /// <param name="sheet">excelsheet</param>
        /// <returns></returns>
        public static DataTable GetTableBySheet(ISheet sheet)
        {
            // Unlike ExcelToTable, this keeps the first row as data and leaves the columns
            // unnamed, so DataTable gives them its default names Column1, Column2 and so on.
            DataTable dt = new DataTable();
            dt.TableName = sheet.SheetName;
            IRow headerRow = sheet.GetRow(sheet.FirstRowNum);
            for (int j = 0; j < headerRow.LastCellNum; j++)
            {
                object obj = GetValueType(headerRow.GetCell(j));
                // Column count starts from the header row; a later row with more cells adds the
                // columns it needs.
                dt.Columns.Add(new DataColumn(string.Empty));
            }
            // Missing rows, and rows whose cells are all empty, add nothing. Cells are copied by
            // index starting at FirstCellNum, so the earlier columns of that row stay empty.
            for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; i++)
            {
                DataRow dr = dt.NewRow();
                bool hasValue = false;
                var rows = sheet.GetRow(i);
                if (rows != null)
                {
                    for (int j = rows.FirstCellNum; j < rows.LastCellNum; j++)
                    {
                        if (j >= dt.Columns.Count)
                        {
                            dt.Columns.Add(new DataColumn(string.Empty));
                        }
                        dr[j] = GetValueType(sheet.GetRow(i).GetCell(j));

                        if (dr[j] != null && dr[j].ToString() != string.Empty)
                        {
                            hasValue = true;
                        }
                    }
                }
                else
                {
                    //空白行直接跳过
                }
                if (hasValue)
                {
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }
        /// <summary>
        /// 也许单元格中的数据看起来并不是文本，却是文本类型数据。
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static string Getstringvalue(ICell cell)
        {
            if (cell == null) return string.Empty;
            // Only string and numeric cells produce text; boolean, formula, blank and error cells
            // give an empty string. Numbers use double.ToString, so 3.0 gives "3".
            switch (cell.CellType)
            {
                case CellType.String: //STRING:
                    return cell.StringCellValue;
                case CellType.Numeric:    //NUMBER：
                    return cell.NumericCellValue.ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// 根据给定的type获取字段的值
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static object GetValue(ICell cell, CellType type)
        {
            try
            {
                // A null cell gives an empty string even when a number was asked for.
                if (cell == null) return string.Empty;
                switch (type)
                {
                    case CellType.String:
                        {
                            switch (cell.CellType)
                            {
                                case CellType.String: //STRING:
                                    return cell.StringCellValue;
                                case CellType.Numeric:    //NUMBER：
                                    return cell.NumericCellValue.ToString();
                                default: return string.Empty;
                            }
                        }
                    case CellType.Numeric:
                        {
                            switch (cell.CellType)
                            {
                                case CellType.String: //STRING:
                                    // Text is parsed as an int, so "42" gives 42. Text that is not
                                    // a whole number throws, and the catch returns 0.
                                    return Convert.ToInt32(cell.StringCellValue);
                                case CellType.Numeric:    //NUMBER：
                                    // The cast drops the fraction toward zero, so 3.9 gives 3 and
                                    // -3.9 gives -3.
                                    return (int)cell.NumericCellValue;
                                default: return 0;
                            }
                        }
                    // Requested types other than String and Numeric give an empty string.
                    default:
                        return string.Empty;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }


        /// <summary>
        /// 一般形式：
        /// =IF(B2>60,"及格","不及格")
        /// 读取公式单元格的文本结果
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        private static string Getformulavalue(ICell cell)
        {
            try
            {
                // Only formula cells return a value here: the formula's cached text result. Any
                // other cell type gives null.
                if (cell == null) return null;
                string strValue;
                switch (cell.CellType)
                {
                    case CellType.Formula:
                        return cell.StringCellValue;
                    default:
                        strValue = null;
                        break;
                }
                return strValue;

            }
            catch (Exception)
            {

                return cell.ErrorCellValue.ToString();
            }
        }

        /// <summary>
        /// 根据XSSFCell类型设置数据
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static object GetValueType(ICell cell)
        {
            // A null or blank cell gives null, which the table readers treat as an empty value.
            try
            {
                if (cell == null)
                    return null;
                switch (cell.CellType)
                {
                    case CellType.Blank: //BLANK:
                        return null;
                    case CellType.Boolean: //BOOLEAN:
                        return cell.BooleanCellValue;
                    case CellType.Numeric: //NUMERIC:
                        return cell.NumericCellValue;
                    case CellType.String: //STRING:
                        return cell.StringCellValue;
                    case CellType.Error: //ERROR:
                        return cell.ErrorCellValue;
                    case CellType.Formula: //FORMULA:
                        // A formula returns its cached numeric result. If the result is text,
                        // NumericCellValue throws and the catch returns the text instead, or,
                        // failing that, the formula itself.
                        return cell.NumericCellValue;
                    default:
                        // Any other type returns = followed by the cell's formula text.
                        return "=" + cell.CellFormula;
                }
            }
            catch (Exception)
            {
                try
                {
                    return cell.StringCellValue;
                }
                catch (Exception)
                {

                    return cell.CellFormula;
                }
            }

        }



        #region 将List集合转换为DataTable

        /// <summary>
        /// 将List集合转换为DataTable
        /// </summary>
        /// <typeparam name='T'>集合元素类型</typeparam>
        /// <param name="collection">集合</param>
        /// <returns></returns>
        public static DataTable ToDataTable<T>(List<T> collection)
        {
            //以类的属性名创建datatable列 
            PropertyInfo[] props = typeof(T).GetProperties(); //获取类的所有属性集合 
            DataTable dt = new DataTable();
            // DataColumn takes no Nullable type, so a nullable property gets a column of its
            // underlying type.
            dt.Columns.AddRange(props.Select(p => new DataColumn(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType)).ToArray()); //添加datatable的列 


            // Each item becomes one row, with values in the same order as props, so column i
            // always holds property i.
            if (collection.Count() > 0)
            {
                for (int i = 0; i < collection.Count(); i++)
                {
                    ArrayList tempList = new ArrayList();
                    foreach (PropertyInfo pi in props)
                    {
                        //获取模型类对象的某一属性的值作为datatable新行的某列的数据，模型类属性个数必须要与datatable的备选属性列个数相同 
                        object obj = pi.GetValue(collection.ElementAt(i), null);
                        tempList.Add(obj);
                    }
                    object[] array = tempList.ToArray();
                    // With no primary key, LoadDataRow always adds a new row. The true argument
                    // accepts it at once, so rows come back Unchanged rather than Added.
                    dt.LoadDataRow(array, true);
                }
            }
            return dt;
        }

        #endregion
    }
}

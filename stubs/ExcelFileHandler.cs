// Stand-in for the maker's Excel import helper (GALREVAN.Framework.BackgroundProcesses.ImportExport),
// written over NPOI: opens a workbook and reads cells by their A1 address.
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace GALREVAN.Framework.BackgroundProcesses.ImportExport
{
    /// <summary>
    /// Opens an .xlsx file and hands out its worksheets.
    /// </summary>
    public class ExcelFileHandler : IDisposable
    {
        private readonly FileStream _stream;
        private readonly XSSFWorkbook _workbook;

        public ExcelFileHandler(string path, FileMode mode)
        {
            _stream = new FileStream(path, mode, FileAccess.Read);
            _workbook = new XSSFWorkbook(_stream);
        }

        /// <summary>
        /// Evaluates formulas so that cells read their computed values.
        /// </summary>
        public void DefaultConfigureExcel()
        {
            _workbook.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll();
        }

        public Worksheet GetWorksheet(int index)
        {
            return new Worksheet(_workbook.GetSheetAt(index));
        }

        public void Dispose()
        {
            _workbook.Close();
            _stream.Dispose();
        }

        /// <summary>
        /// One sheet: its rows up to the last used one (missing rows are null), and cells by address.
        /// </summary>
        public class Worksheet
        {
            private readonly ISheet _sheet;

            public Worksheet(ISheet sheet)
            {
                _sheet = sheet;
                Rows = Enumerable.Range(0, sheet.PhysicalNumberOfRows == 0 ? 0 : sheet.LastRowNum + 1).Select(sheet.GetRow).ToArray();
                Range = new CellRange(sheet);
            }

            public IRow[] Rows { get; }
            public CellRange Range { get; }
        }

        /// <summary>
        /// Cells by A1 address.
        /// </summary>
        public class CellRange
        {
            private readonly ISheet _sheet;

            public CellRange(ISheet sheet)
            {
                _sheet = sheet;
            }

            public Cell this[string address]
            {
                get
                {
                    var reference = new CellReference(address);
                    return new Cell(_sheet.GetRow(reference.Row)?.GetCell(reference.Col));
                }
            }
        }

        /// <summary>
        /// A cell's value: text, number, bool or date; null when the cell is missing or blank.
        /// </summary>
        public class Cell
        {
            public Cell(ICell cell)
            {
                var type = cell?.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell?.CellType;
                Value = type switch
                {
                    CellType.String => cell.StringCellValue,
                    CellType.Numeric when DateUtil.IsCellDateFormatted(cell) => cell.DateCellValue,
                    CellType.Numeric => cell.NumericCellValue,
                    CellType.Boolean => cell.BooleanCellValue,
                    _ => null
                };
            }

            public object Value { get; }
        }
    }
}

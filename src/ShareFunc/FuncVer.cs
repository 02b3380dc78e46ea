/*
 * getVerData returns the same fixed multi-line text of numbered change notes on every call and
 * touches no state.
 */
namespace ShareFunc {
    public class FuncVer {
        public string getVerData() {
            return @"
01. 新增 BindDataFunc 功能。 in 105/04/27
02. DBFunc 的 ToList 更名為 ToIList。 in 105/04/27
03. DataFunc 的 SetModel 改判斷 if (tmpValue != null) 而非 string.IsNullOrWhiteSpace。 in 105/04/29
04. DBFunc 新增 ToMixIList 功能。in 105/05/16
05. DataFunc 新增 SetModel 功能。(將 OtherModel 塞入 Model。) in 105/06/06
";
        }
    }
}

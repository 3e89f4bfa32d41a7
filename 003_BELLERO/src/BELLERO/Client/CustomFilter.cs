/*
 * Holds one Excel AutoFilter setting: the field, the operator, and up to two criteria.
 */
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;


namespace BELLERO.Client
{
    public class CustomFilter
    {
        public object Field;
        public object Criteria1;
        public XlAutoFilterOperator Operator;
        public object Criteria2;
    }
}

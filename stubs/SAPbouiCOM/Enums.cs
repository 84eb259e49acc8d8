// Stand-in for SAP Business One's UI API (client): the enumerations the add-on and its tests use.
namespace SAPbouiCOM
{
    public enum BoFormItemTypes { it_BUTTON, it_STATIC, it_EDIT, it_MATRIX }
    public enum BoMatrixSelect { ms_None, ms_Single }
    public enum BoCreatableObjectType { cot_ChooseFromListCreationParams }
    public enum BoConditionOperation { co_NONE, co_EQUAL, co_NOT_NULL }
    public enum BoFormMode { fm_FIND_MODE, fm_OK_MODE, fm_UPDATE_MODE, fm_ADD_MODE }
    public enum BoDataType { dt_SHORT_TEXT, dt_LONG_TEXT, dt_DATE, dt_LONG_NUMBER, dt_SUM }
}

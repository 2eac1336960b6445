/*
 * Holds report-building switches; the data list is shown unless turned off.
 */
namespace VibrationManage.Builder
{
    public class BuilderOptions
    {
        public bool IsShowDataList { get; set; }

        public BuilderOptions()
        {
            IsShowDataList = true;
        }
    }
}

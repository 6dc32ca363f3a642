/*
 * Two orientation values whose Description attributes repeat their member names.
 */
namespace TouchDesigner.Models
{
    public enum OrientationOptions
    {
        [System.ComponentModel.Description("vertical")]     vertical,
        [System.ComponentModel.Description("horizontal")]   horizontal,
    };
}

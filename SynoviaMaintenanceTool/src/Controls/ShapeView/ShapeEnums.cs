/*
 * Lists the fill styles and the shape kinds that the shape view code can choose between.
 */
namespace Synovia.MaintenanceTool.Controls.ShapeView {
    public enum FillType {
        Solid,
        Gradient
    }

    public enum ShapeType {
        Box,
        Circle,
        Star,
        Triangle,
        Oval,
        Diamond,
        Heart,
        ProgressCircle,
        Path
    }
}

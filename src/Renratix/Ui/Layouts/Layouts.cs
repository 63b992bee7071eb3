// The namespace that CribbageInit names in a using; no type of it is used.
namespace Renratix.Ui.Layouts
{
}

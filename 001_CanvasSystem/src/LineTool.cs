namespace CanvasSystem
{
}

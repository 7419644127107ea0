using System.Windows.Forms;
using QuaviVio;
using DorveNia;

namespace CanvasSystem
{
      /// <summary>
      /// 画布事件
      /// </summary>
      public delegate void SelectedChangedEvent(DorveNia.IPropertyContainer  obj);
      // 工具条 选择进入设计模式， 选择一个图元工具，开始编辑图形。
      public delegate void CurrentToolChangedEvent(CanvasGraph canvas, OperatorTool tool);
}

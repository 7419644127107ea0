/*
 * Lazily creates and caches one ResourceManager for this assembly under the base name Resources,
 * and holds a culture setting that callers can read or replace.
 */
using System.Resources;

namespace CanvasSystem.Properties
{
    internal class Resources
    {
        static System.Resources.ResourceManager  _resMgr ;
        static System.Globalization.CultureInfo  _resCulture ;

        internal Resources(){}
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager {
		    get {
			    // The manager is built on the first read and reused afterwards.
			    if (object.ReferenceEquals(_resMgr, null)) {
				    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Resources", typeof(Resources).Assembly);
				    _resMgr = temp;
			    }
			    return _resMgr;
		    }
	    }
	    /// <summary>
	    /// 重写当前线程的 CurrentUICulture 属性，对
	    /// 使用此强类型资源类的所有资源查找执行重写。
	    /// </summary>
	    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	    public static System.Globalization.CultureInfo Culture {
		    get {
			    return _resCulture;
		    }
		    set {
			    _resCulture = value;
		    }
	    }
    }
}

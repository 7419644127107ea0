/*
 * Keeps one process-wide registry of Shape templates keyed by name, filled when the singleton is
 * first requested by scanning the shapes image folder under the install path. Each .png file there
 * becomes a Shape named after the file without its extension. Later additions and removals go
 * through the same name check. Lookups work by name or by position in the collection's enumeration
 * order, and Dispose releases every stored Shape.
 */
using System;
using System.Collections.Generic;
using System.IO;

using DorveNia;

namespace SolleFen
{
    public class ShapeBase:IDisposable
    {
        #region 数据成员区

        /// <summary>
        /// 图片存储列表
        /// </summary>
        private Shapes shapes=new Shapes();

        #endregion

        #region 属性区
        public int Count
        {
            get { return shapes.Count; }
        }

        public Shape this[int idx]
        {
            get 
            {
                // Position follows the order in which the collection enumerates its values, not
                // any sort. The walk starts from the beginning each time, so it costs one step per
                // earlier entry.
                if (idx >= Count || idx < 0) throw new Exception("Shapes Error");
                int counter = 0;
                Shape img = null;
                Dictionary<string, Shape>.ValueCollection.Enumerator enu;
                enu = shapes.Values.GetEnumerator();
                while (enu.MoveNext())
                {
                    if (counter == idx)
                    {
                        img = enu.Current;
                        break;
                    }
                    counter++;
                }
                enu.Dispose();
                return img;
            }
        }

        public Shape this[string name]
        {
            get { return shapes[name]; }
        }

        #endregion

        /// <summary>
        /// Runs only through Instance, on its first access. The folder scan happens here, so the
        /// registry reflects the folder's contents at that moment.
        /// </summary>
        protected ShapeBase()
        {
            this.shapes = new Shapes();
            CreateShapes();
        }

        #region Instance单例
        private static ShapeBase instance = null;
        public static ShapeBase Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ShapeBase();
                }
                return instance;
            }
        }
        #endregion

        #region 添加/移除元件/获得元件
        /// <summary>
        /// Names must be unique: a shape whose name is already present is not stored, and the call
        /// returns false.
        /// </summary>
        public bool AddShape(Shape shape)
        {
            if (shapes.GetShape(shape.Name) != null) return false;
            shapes.Add(shape.Name, shape);
            return true;
        }

        /// <summary>
        /// Matching is by name, so any Shape with the same name removes the stored one.
        /// </summary>
        public bool RemoveShape(Shape shape)
        {
            if (shapes.GetShape(shape.Name) == null) return false;
            shapes.Remove(shape.Name);
            return true;
        }

        public Shape GetShape(string name)
        {
            return shapes.GetShape(name);
        }


        #endregion

        #region 遍历文件夹搜索元件图片
        private void CreateShapes()
        {
            string path = CommonFunctions.InstallPath + @"images\shapes\";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            DirectoryInfo info = new DirectoryInfo(path);
            FileInfo[] fInfo = info.GetFiles("*.png");
            foreach (FileInfo fi in fInfo)
            {
                string name = fi.Name;
                // For "arrow.png" the extension starts at index 5 and is cut off, leaving "arrow".
                int idx = fi.Name.IndexOf(fi.Extension);
                if (idx != -1)
                    name = name.Remove(idx, fi.Extension.Length);

                Shape shape=new Shape(name);
                this.AddShape(shape);
            }
        }
        #endregion

        public void Dispose()
        {
            // Shape implements Dispose explicitly, so the cast is needed to reach it.
            foreach (Shape shape in shapes.Values)
                ((IDisposable)shape).Dispose();
        }
    }
}

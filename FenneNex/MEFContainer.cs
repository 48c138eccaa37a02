/*
 * Keeps one static MEF container built from this assembly's exported parts. Inject fills an
 * object's imports from it, with no later recomposition of that object.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace FenneNex
{
    /// <summary>
    /// 全局唯一的MEF容器, 收集本程序集中的[Export]部件
    /// </summary>
    public static class MEFContainer
    {
        private static CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(MEFContainer).Assembly));

        /// <summary>
        /// 填充对象的[Import]属性
        /// </summary>
        public static void Inject(object part)
        {
            container.SatisfyImportsOnce(part);
        }
    }
}

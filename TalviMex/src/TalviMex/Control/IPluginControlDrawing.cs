namespace TalviMex.Control {
    using System;
    using TalviMex.Manager;
    using System.Windows.Forms;

    /// <summary>
    /// <para>Интерфейс к плагину, выполняющему роль перерисовки.</para>
    /// </summary>
    public interface IPluginControlDrawing : IPlugin, IDisposable {

        /// <summary>
        /// Происходит перед самой перерисовкой.
        /// </summary>
        bool PrepareDrawing(CommonControl sender);

        /// <summary>
        /// Предоставляет текущий контекст на рисование.
        /// </summary>
        bool ProceedDrawing(CommonControl sender, PaintEventArgs e);

    }
}

using System;
using System.Windows;
using System.Windows.Controls;

namespace Atlassian.Wpf.Control.PathTrimmingTextBlock.Example
{
    /// <summary>
    /// Shows the path given on the command line in a window; narrowing the window shortens it.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            PathTrimmingTextBlock textBlock = new PathTrimmingTextBlock();
            // Without a path, the example shows its own.
            PathTrimmingTextBlock.SetTrimmedText(textBlock,
                args.Length > 0 ? args[0] : typeof(Program).Assembly.Location);

            // The Grid is the parent whose width the text is fitted to.
            Grid grid = new Grid();
            grid.Children.Add(textBlock);
            Window window = new Window { Title = "PathTrimmingTextBlock", Width = 300, Height = 80, Content = grid };
            new Application().Run(window);
        }
    }
}

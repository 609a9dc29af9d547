using System.Reflection;

// Название программы: заголовок окна, подписи сообщений, "О программе" (Application.ProductName)
[assembly: AssemblyTitle("Galsanor DAS")]
[assembly: AssemblyProduct("Galsanor DAS")]

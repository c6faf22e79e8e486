using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Общие сведения об этой сборке предоставляются следующим набором 
// набора атрибутов. Измените значения этих атрибутов, чтобы изменить сведения,
// связанные со сборкой.

// Рассмотрите возможность изменения значений этих атрибутов на запись любого значения, дополнительная сведения об этой сборке.
[assembly: AssemblyTitle("TFS Query Explorer")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("Release")]
[assembly: AssemblyCompany("Example Software")]
[assembly: AssemblyProduct("TFS TYPO3 Addin")]
[assembly: AssemblyCopyright("Copyright © 2006-2010 Example Authors")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Параметр ComVisible со значением FALSE делает типы в этой 
// сборке невидимыми для COM-компонентов.  Если необходим доступ к типу в 
// этой сборке из COM, задайте атрибуту ComVisible значение TRUE для этого типа.
[assembly: ComVisible(false)]

// Если этот проект доступен для COM, следующий GUID служит как 
// идентификатор библиотеки типов
[assembly: Guid("099c0546-2f55-4458-807b-7870703e8e8e")]

// Сведения о версии сборки состоят из следующих четырех значений:
// 
// Основной номер версии
// Дополнительный номер версии 
// Номер построения
// Редакция
// 
// Можно задать все значения или использовать номер построения и 
// Редакция по умолчанию с помощью звездочки "*", как показано ниже:
[assembly: AssemblyVersion("1.5.4.0")]
[assembly: AssemblyFileVersion("1.5.4.0")]

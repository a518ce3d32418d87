using System.Windows;

namespace SignView
{
    // 애플리케이션 수준 이벤트를 처리할 수 있는 코드를 사용할 수 있는 애플리케이션 클래스입니다. 예를 들면
    // Application.Startup, Application.Exit 및 Application.DispatcherUnhandledException입니다.
    public partial class App : Application
    {
    }
}

using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Extensions;

public static class ViewManagerExtensions
{
    private const string AdminPermissionCode = "ADMIN";

    /// <summary>
    /// Есть ли право администратора у текущего пользователя или у того, кто введёт пин-код (спрашивает iikoFront).
    /// </summary>
    public static bool CheckAdminPermission(this IViewManager viewManager) => viewManager.CheckPermission(AdminPermissionCode);
}

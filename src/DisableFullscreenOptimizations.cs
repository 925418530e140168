/*
 * Runs once at startup, before the splash screen. It adds a flag to the current executable's
 * compatibility-layer value under HKEY_CURRENT_USER, and adds the same flag to the __COMPAT_LAYER
 * environment variable of the running process. Any exception inside is caught and logged as a
 * warning, so startup never fails here.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// 优先通过 Windows 兼容层注册表禁用全屏优化；环境变量仅作同进程兜底。
/// </summary>
public static class DisableFullscreenOptimizations
{
	private const string CompatLayerKey = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
	private const string DisableFSOFlag = "DISABLEDXMAXIMIZEDWINDOWEDMODE";
	private const string CompatEnvVar = "__COMPAT_LAYER";

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
	private static void 确保禁用全屏优化()
	{
		try
		{
			// MainModule may be null, hence the ?. operator. A missing path or file skips both the
			// registry step and the environment step.
			string writeExe = Process.GetCurrentProcess().MainModule?.FileName;
			if (string.IsNullOrEmpty(writeExe) || !File.Exists(writeExe))
			{
				Debug.LogWarning("[DisableFullscreenOptimizations] 未能获取当前 exe 路径，跳过处理。");
				return;
			}

			写入注册表兼容层(writeExe);

			string current = Environment.GetEnvironmentVariable(CompatEnvVar) ?? "";
			if (!包含禁用全屏优化标记(current))
			{
				Environment.SetEnvironmentVariable(CompatEnvVar, 追加禁用全屏优化标记(current));
				Debug.LogWarning("[DisableFullscreenOptimizations] 已写入禁用全屏优化配置；完整生效通常从下次启动开始，当前进程仅做环境变量兜底。");
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning("[DisableFullscreenOptimizations] 失败: " + ex.Message);
		}
	}

	private static void 写入注册表兼容层(string exePath)
	{
		using (RegistryKey key = Registry.CurrentUser.CreateSubKey(CompatLayerKey))
		{
			if (key == null)
			{
				Debug.LogWarning("[DisableFullscreenOptimizations] 无法打开兼容层注册表项。");
				return;
			}

			// The value is named by the full exe path. A value that already holds the flag is left
			// untouched. Otherwise the flag is appended, and a new value starts with "~ ".
			string current = key.GetValue(exePath) as string ?? "";
			if (包含禁用全屏优化标记(current)) return;

			string value = string.IsNullOrWhiteSpace(current)
				? "~ " + DisableFSOFlag
				: current.Trim() + " " + DisableFSOFlag;
			key.SetValue(exePath, value, RegistryValueKind.String);
			Debug.Log("[DisableFullscreenOptimizations] 已写入兼容层注册表: " + exePath);
		}
	}

	private static bool 包含禁用全屏优化标记(string value)
	{
		if (string.IsNullOrWhiteSpace(value)) return false;
		// The substring match is case-insensitive, so a lowercase flag also counts.
		return value.IndexOf(DisableFSOFlag, StringComparison.OrdinalIgnoreCase) >= 0;
	}

	private static string 追加禁用全屏优化标记(string value)
	{
		if (包含禁用全屏优化标记(value)) return value;
		// Unlike the registry value, the environment value gets no "~ " prefix.
		if (string.IsNullOrWhiteSpace(value)) return DisableFSOFlag;
		return value.Trim() + " " + DisableFSOFlag;
	}
}

/*
 * Repairs, validates, writes and backs up the Easy Save (ES3) files in the persistent data folder:
 * the main SaveFile.es3, the backup saveback.es3, and their .saving/.tmp/.restore/.tmp.bak side
 * files. Before any scene loads, a static startup pass checks whether the main file parses and
 * holds a slot key. If it does not, or if it is much smaller than a copy, it restores from a temp
 * file or the backup, then deletes leftover temp files and files that are empty, all zeros or
 * unparseable. Writes go through 安全写入存档, which runs one at a time under 保存锁, retries Sync and
 * re-reads the file afterwards. 排队保存 can instead defer writes into _待保存操作, and 刷新排队写入操作 flushes
 * them together into one ES3File. LateUpdate drives a 12-second autosave and a periodic backup
 * while the battle screen is shown. Backups are copied to a temp file, checked, then swapped in
 * with a rollback copy.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class 存档 : MonoBehaviour
{
    /// <summary>
    /// Makes sure a loaded slot has at least one character in 玩家区, and may change the object to get
    /// there. A null save gives false, and a null 玩家区 is replaced by an empty list. If 玩家区 is empty
    /// and promotion is allowed, the first 待战区 entry is moved over. Example: 玩家区 [] and 待战区 [A,B]
    /// become 玩家区 [A] and 待战区 [B], returning true. A null first entry returns false and nothing is
    /// removed.
    /// </summary>
    private bool 确保存档存在可读取玩家角色(存档类 存档对象, bool 允许从待战区提升 = true)
    {
        if (存档对象 == null)
        {
            return false;
        }
        if (存档对象.玩家区 == null)
        {
            存档对象.玩家区 = new List<角色存档>();
        }
        if (存档对象.玩家区.Count > 0)
        {
            return true;
        }
        if (!允许从待战区提升 || 存档对象.待战区 == null || 存档对象.待战区.Count <= 0)
        {
            return false;
        }
        角色存档 角色存档 = 存档对象.待战区[0];
        if (角色存档 == null)
        {
            return false;
        }
        存档对象.待战区.RemoveAt(0);
        存档对象.玩家区.Add(角色存档);
        Debug.LogWarning("[存档] 检测到玩家区为空但待战区有角色，已自动提升1名角色到玩家区以保证读档可用。");
        return true;
    }

    /// <summary>
    /// Builds the key "Save"+序号, so 序号 1 reads "Save1". The default ES3 file is tried first and
    /// saveback.es3 second. Any exception in either attempt is swallowed so the next source is
    /// tried, and null means neither file had the key.
    /// </summary>
    private 存档类 读取槽位存档对象(int 序号)
    {
        string text = "Save" + 序号;
        try
        {
            if (ES3.KeyExists(text))
            {
                return ES3.Load<存档类>(text);
            }
        }
        catch
        {
        }
        try
        {
            // Builds settings for saveback.es3 so both the existence check and the load read the
            // backup file, not the default one.
            ES3Settings es3Settings = new ES3Settings("saveback.es3", (ES3Settings)null);
            if (System.IO.File.Exists(es3Settings.FullPath) && ES3.KeyExists(text, es3Settings))
            {
                return ES3.Load<存档类>(text, es3Settings);
            }
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// Runs at SubsystemRegistration, before the first scene loads, so repairs finish before any
    /// code reads a slot. Steps in order: size-based backup restore, check the main file, restore
    /// from a temp file, fall back to the backup, then clean up. Every failure is caught and
    /// logged, so startup continues.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void 启动前修复损坏存档()
    {
        try
        {
            string persistentDataPath = Application.persistentDataPath;
            string text = Path.Combine(persistentDataPath, "SaveFile.es3");
            string path = Path.Combine(persistentDataPath, "saveback.es3");

            // 优先：按文件大小决定信任主存档还是备份
            try { 强制从备份恢复若大小差距过大(persistentDataPath); } catch { }

            // 优先验证多个临时文件（.saving / .tmp）
            string[] 临时文件候选 = new string[]
            {
                Path.Combine(persistentDataPath, "SaveFile.es3.saving"),
                Path.Combine(persistentDataPath, "SaveFile.es3.tmp"),
            };

            // Existence, parse result, key presence and size of the main file are tracked
            // together. They are refreshed after every restore so later branches judge the file as
            // it is now.
            bool 主存档存在 = File.Exists(text);
            bool 主存档有效 = false;
            bool 主存档含存档键 = false;
            long 主存档大小 = 0L;
            if (主存档存在)
            {
                主存档有效 = 精确验证ES3文件有效性(text, out 主存档含存档键);
                try { 主存档大小 = new FileInfo(text).Length; } catch { }
            }

            // 备份远大于主存档且主存档不可用时疑似主档被截断，强制从可用的备份恢复
            if (File.Exists(path) && !(主存档有效 && 主存档含存档键) && 验证备份文件可用于玩家存档恢复(path))
            {
                // A failed size read leaves 0, which skips this forced restore.
                long 备份大小 = 0L;
                try { 备份大小 = new FileInfo(path).Length; } catch { 备份大小 = 0L; }
                // Restores only if the main file is missing (size 0) or the backup is more than
                // twice its size. Example: main 4000 B and backup 9000 B gives 9000 > 8000, so it
                // restores; a backup of 8000 B would not.
                if (备份大小 > 0L && (主存档大小 <= 0L || 备份大小 > 主存档大小 * 2L))
                {
                    try
                    {
                        if (File.Exists(text))
                        {
                            FileInfo fi = new FileInfo(text);
                            // Clears read-only so File.Copy with overwrite can replace the file.
                            if (fi.IsReadOnly) { fi.IsReadOnly = false; }
                        }
                        File.Copy(path, text, overwrite: true);
                        Debug.LogWarning($"[存档修复] 备份明显大于主存档({主存档大小}B vs {备份大小}B)，已强制从备份恢复");
                        // Re-checks the restored main file so the temp-file step sees the new
                        // state.
                        主存档存在 = true;
                        主存档有效 = 精确验证ES3文件有效性(text, out 主存档含存档键);
                        try { 主存档大小 = new FileInfo(text).Length; } catch { }
                    }
                    catch (Exception e2)
                    {
                        Debug.LogWarning($"[存档修复] 强制备份恢复失败: {e2.Message}");
                    }
                }
            }

            // 主档缺失或损坏 → 从临时文件恢复
            bool 需要从临时恢复 = !主存档有效 || !主存档含存档键;
            // Used only to choose the right log message when no backup exists.
            bool 已从临时文件恢复 = false;

            // Tries .saving before .tmp. The first candidate that leaves a valid, keyed main file
            // ends the method early.
            foreach (string tempPath in 临时文件候选)
            {
                if (!File.Exists(tempPath)) { continue; }

                try
                {
                    // A zero-length temp file is skipped without parsing.
                    FileInfo tempInfo = new FileInfo(tempPath);
                    // 跳过大小为 0 的临时档（通常是写到一半崩溃）
                    if (tempInfo.Length == 0L) { continue; }

                    // A temp file is used only if it parses and holds a Save or HaveSave key.
                    bool tempValid = 精确验证ES3文件有效性(tempPath, out bool tempHasKey) && tempHasKey;
                    if (!tempValid) { continue; }

                    // Restores when the main file is unusable, or when the temp file is more than
                    // twice the main size and over 10 KB larger. Example: main 3000 B and temp
                    // 20000 B: 20000 > 6000 and the gap 17000 > 10240, so it restores. Main 1000 B
                    // and temp 5000 B leaves a gap of only 4000, so it does not.
                    bool 需要本次恢复 = 需要从临时恢复
                        // 或临时档大于主档 2 倍且差距超过 10KB - 主档可能被截断
                        || (主存档存在 && tempInfo.Length > 主存档大小 * 2L && tempInfo.Length - 主存档大小 > 10L * 1024L);

                    if (需要本次恢复)
                    {
                        string 原因描述 = 需要从临时恢复 ? "主存档损坏/不存在" : $"主存档疑似被截断({主存档大小}B vs {tempInfo.Length}B)";
                        Debug.LogWarning($"[存档修复] {原因描述}，从{Path.GetFileName(tempPath)}恢复...");
                        // Overwrites the main file and then deletes the temp file. If the result
                        // still fails the check, the flags stay updated and the loop moves on to
                        // the next candidate.
                        File.Copy(tempPath, text, overwrite: true);
                        try { File.Delete(tempPath); } catch { }
                        主存档有效 = 精确验证ES3文件有效性(text, out 主存档含存档键);
                        try { 主存档大小 = new FileInfo(text).Length; } catch { }
                        已从临时文件恢复 = true;

                        if (主存档有效 && 主存档含存档键)
                        {
                            Debug.Log($"[存档修复] 已从{Path.GetFileName(tempPath)}成功恢复主存档");
                            强制清理残留临时文件(persistentDataPath);
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"[存档修复] 从{Path.GetFileName(tempPath)}恢复失败: {e.Message}");
                }
            }
            // A usable main file, whether it was already good or was just restored, skips the
            // backup fallback.
            if (主存档有效 && 主存档含存档键)
            {
                强制清理残留临时文件(persistentDataPath);
                return;
            }

            // 原有的备份恢复（兜底）
            if (!File.Exists(path))
            {
                // Each log matches one case. Afterwards the automatic cleanup may still delete the
                // main file if it is empty, all zeros or unparseable.
                if (!主存档存在 && !已从临时文件恢复)
                {
                    Debug.LogWarning("[存档修复] 主存档不存在且无备份文件");
                }
                else if (!主存档有效)
                {
                    Debug.LogWarning("[存档修复] 主存档损坏且无备份文件，保留原文件");
                }
                else
                {
                    Debug.Log("[存档修复] 主存档无存档键但也无备份可恢复，跳过");
                }
                强制清理残留临时文件(persistentDataPath);

                bool 自动清理了主存档;
                bool 自动清理了备份存档;
                if (自动清理严重损坏存档文件(text, persistentDataPath, out 自动清理了主存档, out 自动清理了备份存档))
                {
                    Debug.LogWarning($"[存档修复] 启动前自动清理严重损坏存档完成：主存档={自动清理了主存档}，备份存档={自动清理了备份存档}");
                }

                return;
            }

            // 验证备份文件（精确验证而非 TryGetKeys）
            bool 备份文件验证通过 = 精确验证ES3文件有效性(path, out bool 备份文件包含存档键);
            // The backup must parse and hold a Save or HaveSave key before it can replace
            // anything.
            if (备份文件验证通过 && 备份文件包含存档键)
            {
                // 大小保险：主存档有效时也检查备份是否明显更大（主存档被截断场景）
                long 备份大小 = 0L;
                try { 备份大小 = new FileInfo(path).Length; } catch { }
                // Same rule as for temp files: more than 2× and over 10 KB larger. Example: main
                // 2000 B and backup 15000 B gives 15000 > 4000 and a gap of 13000 > 10240.
                bool 备份疑似更完整 = 备份大小 > 主存档大小 * 2L && 备份大小 - 主存档大小 > 10L * 1024L;
                // Restores even over a valid main file when the backup looks more complete.
                if (!主存档有效 || !主存档含存档键 || 备份疑似更完整)
                {
                    string 恢复原因 = !主存档有效 ? "主存档JSON结构损坏" : (!主存档含存档键 ? "主存档缺少存档键" : $"主存档疑似被截断({主存档大小}B vs 备份{备份大小}B)");
                    Debug.LogWarning($"[存档修复] {恢复原因}，从备份恢复...");
                    File.Copy(path, text, overwrite: true);
                    Debug.Log("[存档修复] 已从备份恢复存档");
                }
            }
            else
            {
                Debug.LogWarning("[存档修复] 备份文件也无有效存档数据，保留原文件");
            }

            // A second cleanup runs after any backup restore, so a copied file that is empty, all
            // zeros or unparseable is removed as well.
            强制清理残留临时文件(persistentDataPath);

            bool 二次自动清理了主存档;
            bool 二次自动清理了备份存档;
            if (自动清理严重损坏存档文件(text, persistentDataPath, out 二次自动清理了主存档, out 二次自动清理了备份存档))
            {
                Debug.LogWarning($"[存档修复] 启动前自动清理严重损坏存档完成：主存档={二次自动清理了主存档}，备份存档={二次自动清理了备份存档}");
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[存档修复] 自动修复过程出错: {e.Message}");
        }
    }

    /// <summary>
    /// 若备份文件远大于主文件(备份 > 主*2)，且主档不可解析或不含存档键，从备份覆盖恢复主档
    /// 典型场景: 主档被中途截断后变为 1-10 KB、备份仍为健康大小
    /// </summary>
    private static bool 强制从备份恢复若大小差距过大(string 存档目录)
    {
        // Both paths sit in the given folder, so the startup pass and the runtime pass can share
        // this method.
        string 主存档路径 = Path.Combine(存档目录, "SaveFile.es3");
        string 备份路径 = Path.Combine(存档目录, "saveback.es3");
        if (!File.Exists(备份路径))
        {
            return false;
        }
        // A backup without any slot key is never used to overwrite the main file.
        if (!验证备份文件可用于玩家存档恢复(备份路径))
        {
            Debug.LogWarning("[存档修复] 跳过大小保险恢复：备份文件不包含可恢复的玩家存档数据");
            return false;
        }

        long 主存档大小 = 0L;
        if (File.Exists(主存档路径))
        {
            try { 主存档大小 = new FileInfo(主存档路径).Length; } catch { 主存档大小 = 0L; }
        }
        long 备份大小 = 0L;
        try { 备份大小 = new FileInfo(备份路径).Length; } catch { 备份大小 = 0L; }

        // Example: main 5000 B and backup 10000 B gives 10000 <= 10000, so nothing happens; a
        // 10001 B backup goes on. A missing or unreadable main file (size 0) lets any non-empty
        // backup go on.
        if (备份大小 <= 0L) { return false; }
        if (主存档大小 > 0L && 备份大小 <= 主存档大小 * 2L) { return false; }

        // 主档能解析且含 Save0/Save1/Save2 → 信任主档，不动
        // 主档解析失败或不含存档键 → 使用备份恢复
        if (主存档大小 > 0L && File.Exists(主存档路径))
        {
            try
            {
                byte[] 主档内容 = File.ReadAllBytes(主存档路径);
                if (主档内容.Length > 0)
                {
                    ES3File 主档解析器 = new ES3File(主档内容, new ES3Settings(null, (ES3Settings)null));
                    string[] 主档键名 = 主档解析器.GetKeys();
                    bool 主档含存档键 = false;
                    for (int i = 0; i < 主档键名.Length; i++)
                    {
                        if (主档键名[i] == "Save0" || 主档键名[i] == "Save1" || 主档键名[i] == "Save2")
                        {
                            主档含存档键 = true; break;
                        }
                    }
                    if (主档含存档键)
                    {
                        Debug.Log($"[存档修复] 跳过备份恢复：主档({主存档大小}B)虽小但仍可解析，信任主档");
                        return false;
                    }
                }
            }
            catch
            {
                // 主档解析失败时继续走恢复路径
                Debug.Log("[存档修复] 主档解析失败，将使用备份恢复");
            }
        }

        // 备份明显大于主档，执行覆盖恢复
        for (int i = 0; i < 3; i++)
        {
            // Up to three attempts, waiting 50 ms and then 100 ms between them. Only the third
            // failure is logged.
            try
            {
                if (File.Exists(主存档路径))
                {
                    FileInfo destInfo = new FileInfo(主存档路径);
                    if (destInfo.IsReadOnly) { destInfo.IsReadOnly = false; }
                }
                FileInfo backupInfo = new FileInfo(备份路径);
                if (backupInfo.IsReadOnly) { backupInfo.IsReadOnly = false; }

                // 先复制到独立临时档，再用 File.Replace(临时档, 目标档) 替换主档
                string 恢复临时档 = 主存档路径 + ".restore";
                // The backup is copied to a .restore file first, so the backup file itself is
                // never moved or replaced.
                File.Copy(备份路径, 恢复临时档, overwrite: true);

                if (File.Exists(主存档路径))
                {
                    // File.Replace with no backup path and ignoreMetadataErrors true swaps the
                    // copy in; File.Move is used when there is no main file to replace.
                    File.Replace(恢复临时档, 主存档路径, null, true);
                }
                else
                {
                    File.Move(恢复临时档, 主存档路径);
                }

                // Clears the ES3 file cache so later loads read the restored file rather than an
                // older in-memory copy.
                try { ES3File.cachedFiles.Clear(); } catch { }
                long 新主档大小 = 0L;
                try { 新主档大小 = new FileInfo(主存档路径).Length; } catch { }
                Debug.LogWarning($"[存档修复] 触发大小保险：备份({备份大小}B) > 主({主存档大小}B)*2，已覆盖恢复。新主大小={新主档大小}B");
                return true;
            }
            catch (Exception e)
            {
                if (i < 2) { Thread.Sleep(50 * (i + 1)); }
                else { Debug.LogWarning($"[存档修复] 大小保险恢复失败(已重试3次): {e.Message}"); }
            }
        }
        return false;
    }

    /// <summary>
    /// Accepts the file only if it exists, is non-empty, parses, and holds any of Save0..2 or
    /// HaveSave0..2. Any exception returns false with a warning.
    /// </summary>
    private static bool 验证备份文件可用于玩家存档恢复(string 绝对路径)
    {
        try
        {
            if (string.IsNullOrEmpty(绝对路径) || !File.Exists(绝对路径)) { return false; }
            byte[] bytes = File.ReadAllBytes(绝对路径);
            if (bytes.Length == 0) { return false; }
            ES3File es3File = new ES3File(bytes, new ES3Settings(null, (ES3Settings)null));
            string[] keys = es3File.GetKeys();
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i] == "Save0" || keys[i] == "Save1" || keys[i] == "Save2" || keys[i] == "HaveSave0" || keys[i] == "HaveSave1" || keys[i] == "HaveSave2")
                {
                    return true;
                }
            }
            return false;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[存档修复] 备份文件玩家存档校验失败: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// 强制清理残留临时/半写文件
    /// </summary>
    internal static void 强制清理残留临时文件(string 存档目录 = null)
    {
        // A null or empty folder means the persistent data path, which lets callers leave the
        // argument out.
        if (string.IsNullOrEmpty(存档目录))
        {
            存档目录 = Application.persistentDataPath;
        }
        string[] 待清理列表 = new string[]
        {
            Path.Combine(存档目录, "SaveFile.es3.saving"),
            Path.Combine(存档目录, "saveback.es3.saving"),
            Path.Combine(存档目录, "SaveFile.es3.rollback"),
            Path.Combine(存档目录, "SaveFile.es3.tmp"),
            Path.Combine(存档目录, "SaveFile.es3.tmp.bak"),
            Path.Combine(存档目录, "saveback.es3.tmp"),
            Path.Combine(存档目录, "saveback.es3.tmp.bak"),
        };

        // 先快速扫描有无需要清理的，避免无谓地重试
        bool 存在需清理 = false;
        // Scans first so the forced GC and the retries happen only when at least one listed file
        // exists.
        foreach (string 临时路径 in 待清理列表)
        {
            if (File.Exists(临时路径))
            {
                存在需清理 = true;
                break;
            }
        }
        if (!存在需清理) { return; }

        // 先手动 GC，尽量释放文件句柄
        GC.Collect();
        // Collecting and waiting for finalizers lets unreferenced file streams close before the
        // delete.
        GC.WaitForPendingFinalizers();

        foreach (string 临时路径 in 待清理列表)
        {
            if (!File.Exists(临时路径)) { continue; }

            // Each file gets up to three tries with 50 ms and 100 ms waits, and stops at the first
            // success.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    // 清除只读属性
                    FileInfo fi = new FileInfo(临时路径);
                    if (fi.IsReadOnly) { fi.IsReadOnly = false; }

                    File.Delete(临时路径);
                    Debug.Log($"[存档修复] 已清理残留临时文件: {Path.GetFileName(临时路径)}");
                    break;
                }
                catch (Exception e)
                {
                    if (i < 2) { Thread.Sleep(50 * (i + 1)); }
                    else { Debug.LogWarning($"[存档修复] 清理临时文件失败(已重试3次) {Path.GetFileName(临时路径)}: {e.Message}"); }
                }
            }
        }
    }

    /// <summary>
    /// 用 ES3File 解析文件并读取键，可解析时返回有效；同时检查是否含存档键。
    /// </summary>
    private static bool 精确验证ES3文件有效性(string 绝对路径, out bool 包含存档键)
    {
        // Set false first so every return path, including the catches, leaves the out value
        // defined.
        包含存档键 = false;
        try
        {
            if (!File.Exists(绝对路径)) { return false; }

            byte[] bytes = File.ReadAllBytes(绝对路径);
            if (bytes.Length == 0) { return false; }

            ES3Settings settings = new ES3Settings(null, (ES3Settings)null);
            ES3File es3File = new ES3File(bytes, settings);

            // 解析失败会抛异常，由下方 catch 处理
            string[] keys = es3File.GetKeys();

            // 检查是否含有存档数据可能存储的 Key（包括旧版HaveSave）
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i] == "Save0" || keys[i] == "Save1" || keys[i] == "Save2" || keys[i] == "HaveSave0" || keys[i] == "HaveSave1" || keys[i] == "HaveSave2")
                {
                    包含存档键 = true;
                    break;
                }
            }

            // Returns true for any file that parses, even with no slot key. Callers that need a
            // key must also check 包含存档键.
            return true;
        }
        catch (System.FormatException fe)
        {
            Debug.LogWarning($"[存档验证] JSON损坏({Path.GetFileName(绝对路径)}): {fe.Message}");
            return false;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[存档验证] 异常({Path.GetFileName(绝对路径)}): {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// Drops the key flag; only whether the file parses is reported.
    /// </summary>
    private static bool 精确验证ES3文件有效性(string 绝对路径)
    {
        return 精确验证ES3文件有效性(绝对路径, out _);
    }

    /// <summary>
    /// 判断文件内容是否全为零字节（写入失败/崩溃后常见的坏档）
    /// - 大小为 0 视为全零（空文件当作坏档，自动清理）
    /// - 完全为 0x00 的文件明显无法解析，优先清理
    /// </summary>
    private static bool 文件内容全零(string 绝对路径, out long 文件大小)
    {
        // A missing or unreadable file returns false, so false can also mean "not checked". An
        // empty file returns true with size 0.
        文件大小 = 0L;
        try
        {
            if (string.IsNullOrEmpty(绝对路径) || !File.Exists(绝对路径)) { return false; }
            byte[] buf = File.ReadAllBytes(绝对路径);
            文件大小 = buf.Length;
            if (文件大小 == 0L) { return true; }
            for (int i = 0; i < buf.Length; i++)
            {
                if (buf[i] != 0) { return false; }
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 严重损坏存档判定: 存在但无法解析，或大小为 0，或内容全为 0
    /// </summary>
    private static bool 是严重损坏存档文件(string 绝对路径, out string 原因)
    {
        // Checks run in order: zero size, all-zero content, then parse failure. The first match
        // sets 原因. A missing file is not counted as damaged, and a file that parses without slot
        // keys is kept.
        原因 = string.Empty;
        if (string.IsNullOrEmpty(绝对路径) || !File.Exists(绝对路径)) { return false; }

        long 文件大小 = 0L;
        try { 文件大小 = new FileInfo(绝对路径).Length; } catch { 文件大小 = 0L; }
        if (文件大小 == 0L) { 原因 = "大小为0"; return true; }

        if (文件内容全零(绝对路径, out _)) { 原因 = "内容全为0"; return true; }

        bool 解析通过 = 精确验证ES3文件有效性(绝对路径, out bool _);
        if (!解析通过) { 原因 = "无法解析"; return true; }

        return false;
    }

    /// <summary>
    /// 安全删除文件: 清除只读属性后再删，避免因为只读导致删除失败
    /// </summary>
    private static bool 安全删除文件(string 绝对路径, string 标签, string 原因)
    {
        // Returns true only when the file existed and was deleted; a missing file or a failed
        // delete returns false.
        if (string.IsNullOrEmpty(绝对路径) || !File.Exists(绝对路径)) { return false; }
        try
        {
            FileInfo fi = new FileInfo(绝对路径);
            if (fi.IsReadOnly) { fi.IsReadOnly = false; }
            File.Delete(绝对路径);
            Debug.LogWarning($"[存档] 已删除{标签}: {Path.GetFileName(绝对路径)}，原因={原因}");
            return true;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[存档] 删除{标签}失败: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// 自动清理严重损坏的存档文件(主存档 + 备份存档)
    /// 规则: 大小为0 / 内容全为0 / 无法解析 → 删除让其走"首次开局"干净路径
    /// 同时清理 .saving/.tmp/.tmp.bak 等残留临时档
    /// </summary>
    private static bool 自动清理严重损坏存档文件(string 主存档路径, string 存档目录, out bool 清理了主存档, out bool 清理了备份存档)
    {
        // The backup is checked only when a folder is given. The cache clear and temp cleanup run
        // only if at least one file was deleted.
        清理了主存档 = false;
        清理了备份存档 = false;

        if (是严重损坏存档文件(主存档路径, out string 主存档原因))
        {
            清理了主存档 = 安全删除文件(主存档路径, "主存档", 主存档原因);
        }

        if (!string.IsNullOrEmpty(存档目录))
        {
            string 备份路径 = Path.Combine(存档目录, "saveback.es3");
            if (是严重损坏存档文件(备份路径, out string 备份原因))
            {
                清理了备份存档 = 安全删除文件(备份路径, "备份存档", 备份原因);
            }
        }

        bool 本次清理了 = 清理了主存档 || 清理了备份存档;
        if (本次清理了)
        {
            // 删除后清 ES3 文件缓存，避免 ES3.Load 读到内存中的旧快照
            try { ES3File.cachedFiles.Clear(); } catch { }
            // 顺便清理残留临时/半写文件，避免下次启动再被干扰
            try { 强制清理残留临时文件(存档目录); } catch { }
            Debug.LogWarning($"[存档] 已自动清理严重损坏存档文件：主存档={清理了主存档}，备份存档={清理了备份存档}");
        }

        return 本次清理了;
    }

    /// <summary>
    /// 尝试清理严重损坏的存档文件，清理后同时清空缓存的存档槽
    /// </summary>
    public bool 尝试删除损坏存档文件()
    {
        // The main path comes from the default ES3 settings, and the folder is derived from it,
        // falling back to the persistent data path when it is empty.
        ES3Settings defaultSettings = new ES3Settings();
        string 主存档路径 = defaultSettings.FullPath;
        string 存档目录 = string.IsNullOrEmpty(主存档路径) ? Application.persistentDataPath : Path.GetDirectoryName(主存档路径);

        bool 清理了主存档;
        bool 清理了备份存档;
        bool 已清理严重损坏 = 自动清理严重损坏存档文件(主存档路径, 存档目录, out 清理了主存档, out 清理了备份存档);
        if (已清理严重损坏)
        {
            // 缓存的存档对象已经失效，同时清空以保证下次 Load 不会拿缓存值
            存档1 = null; 存档2 = null; 存档3 = null;
            // After a deletion the cached slot objects are dropped and slots 0–2 are marked
            // absent, so nothing serves data from the deleted file.
            标记存档槽存在_内部(0, false);
            标记存档槽存在_内部(1, false);
            标记存档槽存在_内部(2, false);
        }
        return 已清理严重损坏;
    }

    // 启动兜底阶段再做同逻辑自愈
    private void 尝试自动修复损坏存档()
    {
        try
        {
            // Runtime pass: the same size-based restore and damaged-file cleanup as at startup,
            // but without temp-file recovery.
            string 存档目录 = Application.persistentDataPath;
            // 先按大小差距尝试从备份恢复
            强制从备份恢复若大小差距过大(存档目录);

            bool 自动清理了主存档;
            bool 自动清理了备份存档;
            if (自动清理严重损坏存档文件(Path.Combine(存档目录, "SaveFile.es3"), 存档目录, out 自动清理了主存档, out 自动清理了备份存档))
            {
                Debug.LogWarning($"[存档修复] Start兜底阶段已自动清理严重损坏存档：主存档={自动清理了主存档}，备份存档={自动清理了备份存档}");
            }
        }
        catch (Exception 异常)
        {
            Debug.LogWarning($"[存档修复] 启动兜底恢复失败: {异常.Message}");
        }
    }

    private static bool 验证文件可被ES3解析(string es3文件名)
    {
        // The name is resolved inside the persistent data path before the check.
        return 精确验证ES3文件有效性(Path.Combine(Application.persistentDataPath, es3文件名));
    }

    // 初始化后标记
    public void 标记游戏初始化完成()
    {
        // 游戏已初始化 and 初始化完成时间 feed the safe-backup conditions, including the settle wait after
        // start-up.
        this.游戏已初始化 = true;
        this.初始化完成时间 = Time.realtimeSinceStartup;
        // 初始化完成后在后台逐步预构建读档资源索引
        base.StartCoroutine(this.后台预构建读档索引());
    }

    /// <summary>
    /// Waits two frames, then waits out the 1.5-second post-load period. It then warms
    /// localization, the bag UI and the monster pool, and finally builds the load index. Each stage
    /// has its own catch, so one failure does not stop the later stages. The yields stay outside
    /// the try blocks because C# does not allow yield return inside a try that has a catch.
    /// </summary>
    private IEnumerator 后台预构建读档索引()
    {
        yield return null;
        yield return null;
        // 等待读档后性能保护期结束再预热
        while (处于读档后性能保护期(1.5f))
        {
            yield return null;
        }
        try
        {
            // Looks up one translation so localization data is loaded before the UI first needs
            // it.
            LocalizationManager.GetTranslation("通用_确定", true, 0, true, false, null, null, true);
        }
        catch { }

        // 预热背包界面：打开一帧后立即隐藏，让其中组件提前实例化
        try
        {
            GameObject 背包对象 = 层级.Instance != null ? 层级.Instance.背包 : null;
            // Runs at most once, and only while the bag is hidden, so a bag the player has open is
            // never closed.
            if (背包对象 != null && !this._背包界面预热已执行 && !背包对象.activeSelf)
            {
                this._背包界面预热已执行 = true;
                背包对象.SetActive(true);
                Canvas.ForceUpdateCanvases();
                背包对象.SetActive(false);
            }
        }
        catch (Exception 异常)
        {
            Debug.LogWarning("[存档] 背包界面预热失败（不影响功能）: " + 异常.Message);
        }

        // 预热怪物池：分帧预实例化怪物，避免首次进入战斗时卡顿
        yield return null;
        UnityEngine.Coroutine 怪池预热 = null;
        try
        {
            刷怪管理 当前刷怪 = GamePlay.Instance != null ? GamePlay.Instance.刷怪 : null;
            if (当前刷怪 != null)
            {
                // Waits for the pool warm-up coroutine to finish before building the load index.
                怪池预热 = base.StartCoroutine(当前刷怪.分帧预热怪物池(3));
            }
        }
        catch (Exception 怪池异常)
        {
            Debug.LogWarning("[存档] 怪物池预热启动失败（不影响功能）: " + 怪池异常.Message);
        }
        if (怪池预热 != null) { yield return 怪池预热; }

        try
        {
            this.确保全局读档资源索引();
        }
        catch (Exception 异常)
        {
            Debug.LogError($"[存档] 后台预构建读档索引失败: {异常.Message}");
        }
    }
    private IEnumerator 后台预加载仓库数据()
    {
        yield return null; // 等全局索引构建至少推进一帧
        yield return null;
        if (GamePlay.Instance == null)
        {
            yield break;
        }
        // Caps preloading at three warehouses. Example: 5 unlocked loads warehouses 1, 2 and 3; 0
        // unlocked loads none.
        int 预加载仓库数 = Mathf.Min(GamePlay.Instance.已解锁仓库, 3);
        for (int i = 1; i <= 预加载仓库数; i++)
        {
            this.确保读档仓库已加载(i);
            yield return null; // 每帧只读一个仓库，分散成本
        }
    }

    private void 尝试安全备份()
    {
        // Every condition in 检查是否满足安全备份条件 must pass before any file is touched.
        if (!检查是否满足安全备份条件()) { return; }
        try
        {
            ES3Settings defaultSettings = new ES3Settings();
            string saveFile = defaultSettings.FullPath;
            string backupFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(saveFile), "saveback.es3");
            if (String.IsNullOrEmpty(saveFile) || !System.IO.File.Exists(saveFile)) { return; }

            bool 主存档验证;
            // The main file must parse and hold a slot key, so a damaged main file never becomes
            // the backup.
            if (!精确验证ES3文件有效性(System.IO.Path.Combine(Application.persistentDataPath, defaultSettings.path), out 主存档验证) || !主存档验证)
            {
                Debug.LogWarning("[存档备份] 主存档验证失败，跳过本次备份");
                return;
            }

            if (System.IO.File.Exists(backupFile))
            {
                try { System.IO.FileInfo backupInfo = new System.IO.FileInfo(backupFile); if (backupInfo.IsReadOnly) { backupInfo.IsReadOnly = false; } } catch { }
            }

            // 先复制到临时档、验证后再 Replace 备份
            // 阻止「已截断的主档」被复制成备份形成坏循环
            string 临时备份路径 = backupFile + 原子写入后缀;
            // The source size is taken before copying; a temp copy of a different length is
            // treated as a failed copy and discarded.
            long 主档字节长度 = new System.IO.FileInfo(saveFile).Length;
            System.IO.File.Copy(saveFile, 临时备份路径, overwrite: true);

            long 临时备份字节长度 = new System.IO.FileInfo(临时备份路径).Length;
            if (临时备份字节长度 != 主档字节长度)
            {
                Debug.LogWarning($"[存档备份] 备份文件大小不一致(主:{主档字节长度} 临时:{临时备份字节长度})，跳过本次备份");
                try { System.IO.File.Delete(临时备份路径); } catch { }
                return;
            }

            bool 临时备份校验;
            // The temp copy is parsed on its own before it can replace the current backup.
            if (!精确验证ES3文件有效性(临时备份路径, out 临时备份校验) || !临时备份校验)
            {
                Debug.LogWarning("[存档备份] 临时备份文件校验失败，跳过本次备份");
                try { System.IO.File.Delete(临时备份路径); } catch { }
                return;
            }

            if (!原子替换备份文件(临时备份路径, backupFile, out string 替换错误))
            {
                Debug.LogWarning($"[存档备份] 原子替换失败，跳过本次备份: {替换错误}");
                try { System.IO.File.Delete(临时备份路径); } catch { }
                return;
            }
            // Records the backup time and resets the save counter, so another backup needs a new
            // save and the minimum interval to pass.
            this.上次备份时间 = DateTime.Now;
            this.连续成功保存次数 = 0;
        }
        catch (System.Exception 异常) { Debug.LogError($"[存档备份] 备份失败: {异常.Message}"); }
    }

    /// <summary>
    /// Swaps the checked temp file in with File.Replace and keeps the old backup at .tmp.bak for
    /// rollback. A stale .tmp.bak is deleted first. If the new backup then fails the check, the old
    /// one is restored; with no old one, the bad backup is deleted. On success the rollback copy is
    /// removed. Exceptions return false with the message in 错误.
    /// </summary>
    private static bool 原子替换备份文件(string 临时备份路径, string 备份路径, out string 错误)
    {
        错误 = string.Empty;
        string 回滚路径 = 备份路径 + ".tmp.bak";
        try
        {
            if (string.IsNullOrEmpty(临时备份路径) || !System.IO.File.Exists(临时备份路径))
            {
                错误 = "临时备份文件不存在";
                return false;
            }

            bool 新备份有效;
            if (System.IO.File.Exists(回滚路径))
            {
                try { System.IO.FileInfo 回滚档 = new System.IO.FileInfo(回滚路径); if (回滚档.IsReadOnly) { 回滚档.IsReadOnly = false; } System.IO.File.Delete(回滚路径); } catch { }
            }

            if (System.IO.File.Exists(备份路径))
            {
                try { System.IO.FileInfo 目标档 = new System.IO.FileInfo(备份路径); if (目标档.IsReadOnly) { 目标档.IsReadOnly = false; } } catch { }
                System.IO.File.Replace(临时备份路径, 备份路径, 回滚路径, true);
            }
            else
            {
                System.IO.File.Move(临时备份路径, 备份路径);
            }

            if (!精确验证ES3文件有效性(备份路径, out 新备份有效) || !新备份有效)
            {
                if (System.IO.File.Exists(回滚路径))
                {
                    if (System.IO.File.Exists(备份路径))
                    {
                        System.IO.File.Replace(回滚路径, 备份路径, null, true);
                    }
                    else
                    {
                        System.IO.File.Move(回滚路径, 备份路径);
                    }
                    错误 = "新备份校验失败，已回滚到旧备份";
                }
                else
                {
                    try { if (System.IO.File.Exists(备份路径)) { System.IO.FileInfo 坏备份 = new System.IO.FileInfo(备份路径); if (坏备份.IsReadOnly) { 坏备份.IsReadOnly = false; } System.IO.File.Delete(备份路径); } } catch { }
                    错误 = "新备份校验失败，且没有旧备份可回滚";
                }
                return false;
            }

            try { if (System.IO.File.Exists(回滚路径)) { System.IO.FileInfo 回滚档 = new System.IO.FileInfo(回滚路径); if (回滚档.IsReadOnly) { 回滚档.IsReadOnly = false; } System.IO.File.Delete(回滚路径); } } catch { }
            return true;
        }
        catch (Exception 异常)
        {
            错误 = 异常.Message;
            return false;
        }
    }

    /// <summary>
    /// Copies and clears the queue under the lock, so writes queued during the disk write go into
    /// the next batch. Each action's exceptions are swallowed so one bad action does not block the
    /// rest. If the disk write throws, the batch goes back to the front and the exception is
    /// rethrown. Example: batch [A,B] fails while C was queued, leaving [A,B,C].
    /// </summary>
    private void 刷新排队写入操作()
    {
        // 取出排队的写入操作，一次写入主存档；写盘失败时放回队首，保持原有顺序
        List<Action<ES3File>> list;
        lock (_待保存操作)
        {
            if (_待保存操作.Count == 0) { return; }
            list = new List<Action<ES3File>>(_待保存操作);
            _待保存操作.Clear();
        }
        try
        {
            安全写入存档(file =>
            {
                foreach (Action<ES3File> action in list)
                {
                    try { action(file); } catch { }
                }
            });
        }
        catch
        {
            lock (_待保存操作)
            {
                _待保存操作.InsertRange(0, list);
            }
            throw;
        }
    }

    /// <summary>
    /// 排队写入：场景中有存档对象时随下一次保存（或刷新排队写入）一起写盘，没有时立即安全写入
    /// </summary>
    public static void 排队保存(System.Action<ES3File> 写入操作)
    {
        // With no scene save object, the write happens at once instead of waiting in the queue.
        if (写入操作 == null) { return; }
        if (层级.Instance == null || 层级.Instance.存档 == null)
        {
            安全写入存档(写入操作);
            return;
        }
        lock (_待保存操作)
        {
            _待保存操作.Add(写入操作);
        }
    }

    /// <summary>
    /// 安全写入存档：加锁串行化，创建绑定主存档路径的 ES3File，执行写入操作后同步到磁盘
    /// </summary>
    public static void 安全写入存档(System.Action<ES3File> 写入操作)
    {
        if (写入操作 == null) { return; }

        // Enter with a ref flag ensures the finally block releases 保存锁 only if it was actually
        // taken, even when Enter itself throws.
        bool 已加锁 = false;
        try
        {
            System.Threading.Monitor.Enter(保存锁, ref 已加锁);
            // A fresh ES3File is created on each call; the action fills it, then it is synced
            // while the lock is still held.
            ES3File file = new ES3File(true);
            写入操作(file);
            写入ES3File到磁盘_内部(file);
        }
        finally
        {
            if (已加锁)
            {
                System.Threading.Monitor.Exit(保存锁);
            }
        }
    }

    /// <summary>
    /// 把 ES3File 同步到磁盘并校验写入结果（调用方必须持有 保存锁）
    /// </summary>
    private static void 写入ES3File到磁盘_内部(ES3File es3File)
    {
        // The path to check afterwards comes from the default ES3 settings.
        if (es3File == null) { throw new System.ArgumentNullException(nameof(es3File)); }

        string 磁盘路径 = new ES3Settings().FullPath;

        // 同步到磁盘，失败最多重试 3 次
        System.Exception 同步异常 = null;
        // Up to three Sync attempts with 50 ms and 100 ms waits. After the third failure the last
        // exception is wrapped in an IOException.
        for (int i = 0; i < 3; i++)
        {
            try
            {
                es3File.Sync();
                同步异常 = null;
            }
            catch (System.Exception e)
            {
                同步异常 = e;
                if (i < 2) { System.Threading.Thread.Sleep(50 * (i + 1)); }
                else { break; }
                continue;
            }
            break;
        }
        if (同步异常 != null)
        {
            throw new System.IO.IOException("主存档写入失败", 同步异常);
        }

        // Clears the ES3 cache so later loads read what is now on disk.
        try { ES3File.cachedFiles.Clear(); } catch { }

        // 写后如果磁盘主档为纯 0 / 不可解析，立即报错，避免下次启动才发现坏档
        if (!string.IsNullOrEmpty(磁盘路径))
        {
            long 写后大小;
            // Empty or all-zero content, or a file that fails to parse, throws right after the
            // write. That lets 刷新排队写入操作 put its batch back.
            if (文件内容全零(磁盘路径, out 写后大小))
            {
                throw new System.IO.IOException($"主存档写入后检测到全零内容(大小={写后大小}B)");
            }
            bool 写后有效;
            if (!精确验证ES3文件有效性(磁盘路径, out 写后有效))
            {
                throw new System.IO.IOException("主存档写入后校验失败");
            }
        }
    }
    /// <summary>
    /// Saves are skipped while a load is running or during the post-load period; later autosaves
    /// write the changes made in memory.
    /// </summary>
    public void 保存游戏() {
        // 读档中与读档后保护期内不写盘，内存中的改动由之后的自动保存写入
        if (!允许存档 || _读档阶段中 || 处于读档后性能保护期(读档后延迟保存保护秒))
        {
            return;
        }
        this._强制同步保存 = false;
        this.执行保存游戏();
    }

    /// <summary>
    /// Each call adds to the counter, but at most one deferred backup is pending, so several saves
    /// in one frame lead to one backup.
    /// </summary>
    private void 备份存档文件()
    {
        // 只增加计数，真正的安全备份延迟到下一帧执行。
        this.连续成功保存次数 += 1;
        if (this._延迟安全备份协程 != null)
        {
            return;
        }
        this._延迟安全备份协程 = base.StartCoroutine(this.延迟安全备份());
    }

    private IEnumerator 延迟安全备份()
    {
        // Waits one frame, then clears the handle before backing up so a later save can schedule
        // the next backup.
        yield return null;
        this._延迟安全备份协程 = null;
        this.尝试安全备份();
    }

    // 安全备份前的条件检查
    private bool 检查是否满足安全备份条件()
    {
        // 条件 1：当前没有正在保存
        if (正在保存中) { return false; }
        // 条件 2：游戏初始化已完成
        if (!游戏已初始化) { return false; }
        // 条件 3：等待期已过
        if (Time.realtimeSinceStartup < 初始化完成时间 + 初始化稳定等待秒) { return false; }
        // 条件 4：至少保存了一次
        if (连续成功保存次数 < 1) { return false; }
        // 条件 5：距离上次备份间隔 >= 最小间隔
        if ((DateTime.Now - 上次备份时间).TotalSeconds < 备份最小间隔秒) { return false; }
        // 条件 6：主档可以成功解析且含存档键
        try
        {
            ES3Settings defaultSettings = new ES3Settings();
            bool 主存档验证结果;
            if (!精确验证ES3文件有效性(Path.Combine(Application.persistentDataPath, defaultSettings.path), out 主存档验证结果) || !主存档验证结果)
                return false;
        }
        catch { return false; }
        return true;
    }

    /// <summary>
    /// Timers advance only while saving is allowed, the battle screen is active and the 20-second
    /// post-load period is over. Otherwise they keep their value and pause. Unscaled time keeps the
    /// 12-second autosave running when the time scale is 0.
    /// </summary>
    private void LateUpdate()
    {
        // 旧的延迟保存标记仅做复位
        if (this._延迟保存待执行)
        {
            this._延迟保存待执行 = false;
            this._延迟保存计时器 = 0f;
        }

        if (允许存档 && 层级.Instance != null && 层级.Instance.战斗画面 != null && 层级.Instance.战斗画面.activeSelf && !处于读档后性能保护期(20f))
        {
            this._自动保存计时器 += Time.unscaledDeltaTime;
            if (this._自动保存计时器 >= 12f)
            {
                this._自动保存计时器 = 0f;
                this._强制同步保存 = false;
                this.执行保存游戏();
            }

            this._自动备份计时器 += Time.unscaledDeltaTime;
            // The backup timer runs on its own, so backups follow 备份最小间隔秒 rather than the autosave
            // period.
            if (this._自动备份计时器 >= 备份最小间隔秒)
            {
                this._自动备份计时器 = 0f;
                try { this.备份存档文件(); }
                catch (System.Exception 主线程备份异常) { Debug.LogError($"[存档] 自动备份失败: {主线程备份异常.Message}"); }
            }
        }
    }

    public void 立即保存游戏()
    {
        // 只允许在返回标题画面时授权一次保存
        if (!this._允许一次立即保存) { Debug.LogWarning("[存档] 已拦截未授权的立即保存调用。当前仅允许返回标题时立即保存。"); return; }
        // The authorization is used up before saving, so a second call is rejected until
        // 授权返回标题立即保存一次 runs again. _强制同步保存 marks this save as forced.
        this._允许一次立即保存 = false;
        _退出中 = true;
        this._强制同步保存 = true;
        this.执行保存游戏();
        _退出中 = false;
    }

    /// <summary>授权下一次立即保存（返回标题时使用）。</summary>
    public void 授权返回标题立即保存一次()
    {
        // Grants exactly one 立即保存游戏 call.
        this._允许一次立即保存 = true;
    }
}

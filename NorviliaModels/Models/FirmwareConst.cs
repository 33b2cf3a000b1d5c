/*
 * Declares one shared constant, 10, the limit on how many items can be selected.
 */
using System;

namespace Norvilia.Models
{

    // ファームウェアモデルの定数

    public static class FirmwareConst
    {
        public const Int32 KMaxSelected = 10;                       // 選択可能な最大数
    }

}

/*
 * Named byte offsets of the fields inside a value-edit control's record. The gap between
 * neighbouring offsets gives each field's width, so a field must not be moved without also moving
 * the fields around it.
 */
namespace TouchDesigner.CompileTools
{
    internal enum ValueEditPos
    {
        /// <summary>
        /// Offsets step by 4 from 0x08 to 0x28, so each position and size field spans four bytes.
        /// </summary>
        CtrlPosX	= 0x08,		// v数値コントロールの矩形の左上のX座標（キャンバスベース）
        CtrlPosY	= 0x0C,		// v数値コントロールの矩形の左上のY座標（キャンバスベース）
        CtrlSizeX	= 0x10,		// v数値コントロールの矩形の幅
        CtrlSizeY	= 0x14,		// v数値コントロールの矩形の高さ
        TextPosX	= 0x18,		// vテキスト描画位置（キャンバスベース）
        TextPosY	= 0x1C,		// vテキスト描画位置（キャンバスベース）
        SrcValMin   = 0x20,	    // v入力値のクリッピングの最小値
        SrcValMax   = 0x24,    // v入力値のクリッピングの最大値
        /// <summary>
        /// SpSrc0 and SpOut0 each span 0x20 (32) bytes, up to the next offset.
        /// </summary>
        SpSrc0	    = 0x28,		// v上下ボタン短押しの加算値
        SpOut0	    = 0x48,    	// v上下ボタン短押し最終値
        /// <summary>
        /// UnitText spans 8 bytes (0x68 to 0x70) and DescText 24 bytes (0x70 to 0x88).
        /// </summary>
        UnitText    = 0x68,	    // v単位表示用のシンボル（LNG_CHCODE_BYTESでの格納）、文字コードの設定に対応
        DescText	= 0x70,	    // v補足テキスト表示用のシンボル（LNG_CHCODE_BYTESでの格納）、文字コードの設定に対応
        /// <summary>
        /// From 0x88 to 0x9B the offsets step by one, so each of these fields is a single byte.
        /// </summary>
        DecimalPlaces=0x88,		// v表示小数点以下桁数（符号付きの１の補数で指定）
        DisplayMode	= 0x89,     // v表示モ一ド
        TextAlign   = 0x8a,     // v表示文字寄せ
        TouchFontNo = 0x8b,     // v文字コードにより有効化されるフォント番号
        ShowPlusSign= 0x8c,     // v表示する値が正の場合に+を付加するか否か
        DisplayFormat=0x8d,     // v表示方法。10進,16進、2進の選択
        LeadingZeros= 0x8e,     // v表示する値の先頭に0を挿入するか否か
        SpActivePairsCode=0x8f, // v上下ボタンで含まれるボタンを表すコード
        TextColor	= 0x90,	    // v表示色
        Obj_data_source		= 0x94,	// ■オブジェクトリンク：入力データソース
        Obj_data_source_m_nr= 0x95,	// ■オブジェクトリンク：入力データソースのローカルメモリ番号
        Obj_data_source_bit_nr=0x96,// ■オブジェクトリンク：入力ビットアドレス
        Obj_data_source_format=0x97,// ■オブジェクトリンク：入力データフォーマット
        Obj_data_source_scan_mode = 0x98,// ■オブジェクトリンク：入力データ更新を常時行うか
        Obj_child_1_nr= 0x99,		// ■オブジェクトリンク：子オブジェクトの番号
        Obj_child_2_nr= 0x9a,		// ■オブジェクトリンク：子オブジェクトの番号
        InputMode	= 0x9b,		// v入力モード（データビュー用値参照指示）
        /// <summary>
        /// These three step by two, so each counter is two bytes wide, and Reserve_x_ui32x4 starts
        /// right after them at 0xA2.
        /// </summary>
        StepUpdownBtFirst= 0x9C,    // v長押し状態に遷移するまで有効なカウンタの値
        StepUpdownBtSlow = 0x9E,    // vボタン押下状態で、最初にスロー状態に遷移するまで有効なカウンタの初期値
        StepUpdownBtFast = 0xA0,    // vスロー状態で、ファスト状態に遷移するまで有効なカウンタの初期値
        Reserve_x_ui32x4 = 0xA2    // ■予約
    };
}

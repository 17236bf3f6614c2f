-m
-memwidth 16
-romwidth 16
-o hex_output.hex
hex_input.out
